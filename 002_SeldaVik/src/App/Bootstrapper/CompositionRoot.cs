/*
 * Builds the Autofac container for the player by registering its modules in sequence. DX11Module
 * registers the Direct2D and DirectWrite factories, the Direct3D11 device with its shader bytecode
 * builder, and the objects derived from that device. NodeInstanceProvider opens a child lifetime
 * scope for each node request. In that scope the node gets its own IUniqueIdProvider carrying its
 * Guid, and the node type is resolved from the scope. AppModule registers the concrete and open
 * generic node types that those scopes build.
 */
using Autofac;
using System;
using SeldaVik.Player.BootStrap.Modules;
using SharpDX.Direct2D1;
using SharpDX.DirectWrite;
using System.Windows.Forms;
using Autofac.Builder;
using SeldaVik.Core.Graphics;
using SeldaVik.DX11;
using SeldaVik.Graphics.Direct3D11;
using System.IO;
using Zio;
using Zio.FileSystems;
using SeldaVik.Core;
using SeldaVik.Graphics.Direct2D;
using SeldaVik.API;
using SeldaVik.Nodes.Automaton;
using SeldaVik.Core.Nodes.Automaton;
using SeldaVik.Runtime.Graph;
using SeldaVik.Nodes.RootPatch;
using SeldaVik.Graph.Model.Root;
using SeldaVik.Nodes.Root.Generic;
using SeldaVik.Nodes.Direct3D11;
using SeldaVik.Library.Graphics.Direct3D11;
using SeldaVik.Nodes.Automaton.Generic;
using SeldaVik.Runtime;
using SeldaVik.Runtime.Attributes;
using SeldaVik.Core.D3DCompiler;
using SeldaVik.Library.AssimpImporter;

namespace SeldaVik.App.Bootstrapper
{
    public class CompositionRoot
    {
        public IContainer RootContainer
        {
            get;
            private set;
        }

        public CompositionRoot()
        {
            ContainerBuilder builder = new ContainerBuilder();

        
            builder.RegisterModule<ApplicationContextModule>();
    
            builder.RegisterModule<DX11Module>();
            builder.RegisterModule<InputModule>();
            builder.RegisterModule<TimelinerModule>();
            builder.RegisterModule<GraphModule>();
            builder.RegisterModule<VfsModule>();
            builder.RegisterModule<LoaderModule>();
            builder.RegisterModule<AppModule>();
            // RootContainer is assigned only after every module has loaded, and its setter is
            // private, so the container is fixed once the constructor returns.
            RootContainer = builder.Build();
        }

      
    }

    public class DX11Module : Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            // No lifetime is set on this registration, so under Autofac's default a new factory is
            // created on each resolve.
            builder.Register(c => new global::SharpDX.Direct2D1.Factory(global::SharpDX.Direct2D1.FactoryType.MultiThreaded))
                .As<global::SharpDX.Direct2D1.Factory>();

            // A single Factory1 registration answers requests for both Factory1 and its base type
            // Factory.
            builder.Register(c => new global::SharpDX.DirectWrite.Factory1(global::SharpDX.DirectWrite.FactoryType.Shared))
            .As<global::SharpDX.DirectWrite.Factory1>()
            .As<global::SharpDX.DirectWrite.Factory>();

            // The system font collection is fetched through the resolved DirectWrite Factory each
            // time a FontCollection is requested.
            builder.Register(c => c.Resolve<global::SharpDX.DirectWrite.Factory>()
              .GetSystemFontCollection(false)).As<global::SharpDX.DirectWrite.FontCollection>();



            builder.RegisterType<EmbeddedShaderBuilder>()
               .As<IShaderByteCodeBuilder>().SingleInstance();

            var creationFlags = SharpDX.Direct3D11.DeviceCreationFlags.BgraSupport;

            // The lambda captures creationFlags. BGRA support on the device is required for
            // Direct2D interop with Direct3D11. The single device instance is created lazily on
            // first resolve.
            builder.Register(c => new Direct3D11GraphicsDevice(
                c.Resolve<IShaderByteCodeBuilder>(),
                creationFlags)).SingleInstance();

        
            builder.Register(c => {
                // The Direct2D context is built from the device's DXGI interface. The queried DXGI
                // reference is disposed after the context has been constructed.
                var dev = (SharpDX.Direct3D11.Device)c.Resolve<Direct3D11GraphicsDevice>();
                using (var dxgiDev = dev.QueryInterface<SharpDX.DXGI.Device>())
                {
                    var renderContext = new Direct2DRenderContext(dxgiDev);
                    return renderContext;
                }

            }).SingleInstance();

            builder.Register(c => {
                return new ShaderCollectionFactory(c.Resolve<Direct3D11GraphicsDevice>(),
                    ShaderCollectionFactoryStorage.Shared
                        );
            }).SingleInstance();


            IFileSystem pfs = new PhysicalFileSystem();


            FlareConfiguration settings = new FlareConfiguration();
            var sharedshaderpath = pfs.ConvertPathFromInternal(Path.Combine(settings.DataPath, "shaders", "hlsl"));
            var includespath = pfs.ConvertPathFromInternal(Path.Combine(settings.DataPath, "shaders", "hlsl", "sysincludes"));

            builder.RegisterType<EmbeddedShaderPartsAssembler>()
              .As<IShaderPartsAssembler>().SingleInstance();
        }
    }

    public class NodeInstanceProvider : INodeInstanceProvider
    {
        Autofac.ILifetimeScope parentscope;
        Autofac.ILifetimeScope currentscope;

        public NodeInstanceProvider( global::Autofac.ILifetimeScope scope)
        {
            parentscope = scope;
        }

        /// <summary>
        /// Carries the Guid given to GetInstance, so that components resolved inside that node's
        /// scope can take IUniqueIdProvider as a dependency.
        /// </summary>
        class NodeIdProvider : IUniqueIdProvider
        {
            public NodeIdProvider(Guid uid)
            {
                UniqueId = uid;

            }
            public Guid UniqueId { get; private set; }
        }

        /// <summary>
        /// These registrations exist only in the child scope and take precedence over parent
        /// registrations for the same service. They include a fresh id provider for this node.
        /// </summary>
        void SetChildScope(Guid id,ContainerBuilder cb,Type t)
        {
            cb.RegisterType(t).AsSelf();
        
            cb.Register(ctx => new NodeIdProvider(id)).As<IUniqueIdProvider>();
        }

        void SetChildScope(Guid id, ContainerBuilder cb, Type t,Type tState)
        {
            cb.RegisterType(t).AsSelf();
            // The state type is InstancePerDependency, so every resolve of it within the scope
            // yields a new state object.
            cb.RegisterType(tState).AsSelf().InstancePerDependency();

            cb.Register(ctx => new NodeIdProvider(id)).As<IUniqueIdProvider>();
        }

        public object GetInstance(Guid id,Type t)
        {
            // Each call opens a new child scope of the parent. currentscope holds only the most
            // recently opened one.
            currentscope = parentscope.BeginLifetimeScope(cb=> SetChildScope(id,cb, t));

           return currentscope.Resolve(t);
        }

        public object GetInstance(Guid id, Type t,Type tstate)
        {
            currentscope = parentscope.BeginLifetimeScope(cb => SetChildScope(id, cb, t,tstate));

            // The state type is registered in the scope, but only t is resolved directly.
            return currentscope.Resolve(t);
        }





    }

    public class AppModule : Module
    {
        /// <summary>
        /// Node types registered here are resolved through the child scopes that
        /// NodeInstanceProvider opens. Open generics go through RegisterGeneric, so closed types
        /// such as RootOutputGenericNode&lt;float&gt; resolve without a separate registration.
        /// </summary>
        protected override void Load(ContainerBuilder builder)
        {

     
            #region Automaton

            builder.RegisterType<SeldaVik.Nodes.Automaton.FileAudioNodeMinim>();

            builder.RegisterGeneric(typeof(SwitchGenericNode<>));


            // Root nodes

            builder.RegisterType<RootFunctionOperatorNode>();

            builder.RegisterGeneric(typeof(RootStatefulOperatorNode<>));

            // Root Window
            builder.RegisterType<RenderWindowNode>();

            builder.RegisterType<RootSubPatchNodeInstance>();

            builder.RegisterGeneric(typeof(RootOutputGenericNode<>));

            builder.RegisterType<LayerShaderScriptNode>();

            builder.RegisterGeneric(typeof(RootInputGenericNode<>));

            builder.RegisterType<StaticTexture2d>();








            builder.RegisterType<RootStatelessFunctionSlicewiseNode>();

            builder.RegisterType<FlmStaticMeshesNode>();

            builder.RegisterType<AssimpStaticRiggedGeometry>();

            builder.RegisterType<LayerShaderComputeScriptNode>();

            builder.RegisterType<FlmStaticMeshesSequenceNode>();

            #endregion
        }
    }
}
