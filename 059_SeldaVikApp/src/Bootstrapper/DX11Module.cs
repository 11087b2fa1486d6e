/*
 * Registers the Direct3D 11 and Direct2D services around one shared device. The RenderDevice is
 * created once, and the Direct2D and DirectWrite factories, the wrapped graphics device, the
 * Direct2D render context and, through DirectWrite, a font collection read from this executable's
 * resources are taken from it. Shader library code classes and function predicators found in the
 * scanned assemblies are registered by type, followed by the scene, resource and shader helpers.
 */
using SharpDX;
using SharpDX.DXGI;
using Autofac;
using FeralTic.DX11;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Graphics.Direct3D11.Desktop;
using SeldaVik.Core.Graphics;
using SeldaVik.Graphics.Direct2D;
using System.IO;
using System.Reflection;
using System.Linq;
using SeldaVik.Core;
using SeldaVik.Core.Reflection;
using SeldaVik.DX11;
using SeldaVik.Core.DX11.Library;
using SeldaVik.Core.DX11.Renderer;
using SeldaVik.Core.DX11;
using SeldaVik.Core.DX11.Rendering;
using SeldaVik.DX11.SceneGraph;
using SeldaVik.Core.DX11.Utils;

namespace SeldaVik.App.Bootstrapper
{
    public class DX11Module : Autofac.Module
    {
        protected override void Load(ContainerBuilder builder)
        {

            var lister = new AssemblyLister();

            lister.AddDomain();
            lister.AddFolder(System.IO.Path.GetDirectoryName(System.Windows.Forms.Application.ExecutablePath), false);



            //GraphicsDevice
           builder.Register(c => new RenderDevice(SharpDX.Direct3D11.DeviceCreationFlags.BgraSupport, 0))
                .As<RenderDevice>()
                .As<DxDevice>()
                .SingleInstance();

            builder.RegisterType<FeralTic.DX11.RenderContext>().SingleInstance();

            //Direct2D Factory
            builder.Register(c => c.Resolve<DxDevice>().D2DFactory)
                .As<SharpDX.Direct2D1.Factory>();

            var filesystem = new Zio.FileSystems.PhysicalFileSystem();

            var config = new FlareConfiguration();

            builder.RegisterType<EmbeddedShaderBuilder>().As<IShaderByteCodeBuilder>()
                .SingleInstance();

            // Wraps the same DXGI factory and device, with the embedded shader bytecode builder
            // and a default configuration.
            builder.Register(c => new Direct3D11GraphicsDevice(c.Resolve<DxDevice>().Factory, c.Resolve<DxDevice>().Device,
                c.Resolve<IShaderByteCodeBuilder>(), new GraphicsDeviceConfiguration())).
                SingleInstance();
            builder.Register(c =>
            {
                var devinterface = c.Resolve<DxDevice>().Device;
                // The queried DXGI interface is released when the block ends, after the Direct2D
                // context has been built from it.
                using (var device = devinterface.QueryInterface<SharpDX.DXGI.Device>())
                {
                    return new Direct2DRenderContext(device);
                }
            })
           .SingleInstance();

            builder.RegisterType<RenderWindowFactory>().As<IRenderWindowFactory>().SingleInstance();

            builder.Register(c => c.Resolve<DxDevice>().DWriteFactory).As<SharpDX.DirectWrite.Factory1>()
                .SingleInstance();

            // Fonts come from resources of this executable through DelegateFontLoader, whose key
            // identifies the collection to DirectWrite.
            builder.Register(c => RegisterFont(c.Resolve<SharpDX.DirectWrite.Factory1>()))
               .As<SharpDX.DirectWrite.FontCollection>()
               .SingleInstance();

                // Shader library code classes are registered as themselves and their interfaces,
                // with a new instance per resolve.
                builder.RegisterAssemblyTypes(lister.Assemblies.ToArray())
                       .Where(t => typeof(IShaderLibraryCode).IsAssignableFrom(t) && t.IsClass && !t.IsAbstract)
                       .AsImplementedInterfaces().AsSelf();

            // Predicators are single instances; AppNodeLister receives them all as its enumerable
            // of IFunctionPredicator.
            builder.RegisterAssemblyTypes(lister.Assemblies.ToArray())
                   .Where(t => typeof(IFunctionPredicator).IsAssignableFrom(t) && t.IsClass && !t.IsAbstract)
                   .AsImplementedInterfaces().AsSelf().SingleInstance();

            // These helpers get a new instance per resolve.
            builder.RegisterType<BasicChildProcessor>().As<IChildProcessor>();
            builder.RegisterType<UIProfiler>().As<IUIProfiler>().SingleInstance();


            builder.RegisterType<ImmediateResourceLoader>().As<IResourceLoader>();
            builder.RegisterType<SceneManagerAggregate>().As<ISceneManager>();

            builder.RegisterType<SceneGraphNodeContainer>();
            builder.RegisterType<SceneGraphNodeFactory>();

            builder.RegisterType<ShaderScriptManager>();

            builder.RegisterType<ComputeLibraryCompiler>().As<IComputeLibraryHandler>();
            builder.RegisterType<EmbeddedEffectCache>().As<IEffectCache>();

        }

        private static SharpDX.DirectWrite.FontCollection RegisterFont(SharpDX.DirectWrite.Factory1 dwFactory)
        {
            SharpDX.DirectWrite.FontCollection fc;

            var fontloader = DelegateFontLoader.FromAssemblyResource( dwFactory, Assembly.GetExecutingAssembly());

            fc = new SharpDX.DirectWrite.FontCollection(dwFactory, fontloader, fontloader.Key);
            return fc;
        }
    }

}
