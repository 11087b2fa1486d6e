/*
 * Registers the Direct3D 11 services in the container: the render device, its Direct2D factory,
 * the render context, scene graph helpers and the effect cache. It also registers shader library
 * and function predicator classes found by scanning assemblies. Autofac calls Load when
 * CompositionRoot registers this module, before the container is built.
 */
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Autofac;
using Autofac.Builder;
using SeldaVik.Core.DX11.Library;
using SeldaVik.Core.Model.Base;
using SeldaVik.Core.Reflection;
using SeldaVik.Core.Rendering;
using SeldaVik.Core.Rendering.Scenes;
using SeldaVik.Core.Text;
using SeldaVik.DX11.SceneGraph;
using SeldaVik.DX11.SceneGraph.Data;
using SeldaVik.Runtime.Scripting;
using FeralTic.DX11;
using SeldaVik.Core.DX11.Renderer;
using SeldaVik.Core.DX11;
using SeldaVik.Core.DX11.Rendering;
using SeldaVik.DX11;
using SeldaVik.Core.DX11.Utils;
using SharpDX.Direct2D1;

namespace SeldaVik.App.Bootstrapper
{
    public class DX11Module : Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            var lister = new AssemblyLister();
            
            lister.AddDomain();
            lister.AddFolder(System.IO.Path.GetDirectoryName(Application.ExecutablePath), false);

            // The device is created with BGRA support, which Direct2D interop on a Direct3D 11
            // device requires; the one instance answers both RenderDevice and DxDevice.
            builder.Register(c => new FeralTic.DX11.RenderDevice(SharpDX.Direct3D11.DeviceCreationFlags.BgraSupport, 0))
                .As<FeralTic.DX11.RenderDevice, DxDevice>().SingleInstance();

            builder.RegisterType<RenderContext>().SingleInstance();
            // Not a singleton, but each resolve reads the factory from the single device, so it
            // stays tied to that device.
            builder.Register(c => c.Resolve<DxDevice>().D2DFactory).As<Factory>();

            builder
                .RegisterAssemblyTypes(lister.Assemblies.ToArray())
                    .Where(t => typeof(IShaderLibraryCode).IsAssignableFrom(t) && t.IsClass && !t.IsAbstract)
                    .AsSelf().AsImplementedInterfaces();

            // Unlike the shader library classes above, which are built fresh for each dependency,
            // predicators are shared singletons.
            builder
				.RegisterAssemblyTypes(lister.Assemblies.ToArray())
                    .Where(t => typeof(IFunctionPredicator).IsAssignableFrom(t) && t.IsClass && !t.IsAbstract)
                    .AsSelf().AsImplementedInterfaces().SingleInstance();


            builder.RegisterType<BasicChildProcessor>()
                .As<IChildProcessor>();

            builder.RegisterType<ImmediateResourceLoader>()
                .As<IResourceLoader>();

            builder.RegisterType<SceneManagerAggregate>()
                .As<ISceneManager>();

            builder.RegisterType<SceneGraphNodeContainer>();
            builder.RegisterType<SceneGraphNodeFactory>();
            builder.RegisterType<ShaderScriptManager>();
            
            
            builder.RegisterType<ComputeLibraryCompiler>()
                .As<IComputeLibraryHandler>();


            builder.RegisterType<EmbeddedEffectCache>().As<IEffectCache>();
        }
    }
}
