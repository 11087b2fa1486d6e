/*
 * Builds the Autofac container that the rest of the player resolves its services from. Two modules
 * are registered first, then the application-wide services, most as singletons so every consumer
 * shares one instance of the context, timeline, project, graph and input collectors. Types without
 * SingleInstance, such as the node instance provider, logger and script editor, are created fresh
 * for each dependency. Type converter factories are found by scanning the assemblies gathered by
 * an assembly lister rather than listed by hand. The container is built once in the constructor
 * and exposed through RootContainer.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Windows.Forms;
using Autofac;
using SeldaVik.API;
using SeldaVik.App.Bootstrapper;
using SeldaVik.Core;
using SeldaVik.Core.Application;
using SeldaVik.Core.Base;
using SeldaVik.Core.DX11;
using SeldaVik.Core.DX11.Renderer;
using SeldaVik.Core.Engine;
using SeldaVik.Core.IO;
using SeldaVik.Core.Input;
using SeldaVik.Core.Model.Base;
using SeldaVik.Core.Model.IO;
using SeldaVik.Core.Model.Timeliner;
using SeldaVik.Core.Reflection;
using SeldaVik.Runtime.Scripting;
using SeldaVik.DX11;
using SeldaVik.DX11.SceneGraph;
using SeldaVik.Runtime;
using SeldaVik.Runtime.ControlLayout;
using SeldaVik.Runtime.Graph;
using SeldaVik.Runtime.Serialization;
using SeldaVik.Runtime.Timeliner;

namespace SeldaVik.App.Bootstrapper
{
    public class CompositionRoot
    {
        public IContainer RootContainer { get; private set; }

        private class DiagnosticsLogger : ILogger
        {
            public void Log(NotificationSeverity severity, string message)
            {
                // Writes each message to the debug output as the severity in brackets followed by
                // the message, so severity S and message m appear as "[S] : m".
                System.Diagnostics.Debug.WriteLine(String.Format("[{0}] : {1}", severity, message));
            }
        }

        public CompositionRoot()
        {
			var appPath = System.IO.Path.GetDirectoryName(Application.ExecutablePath);

            var cb = new ContainerBuilder();

			var lister = new AssemblyLister();
			lister.AddDomain();
			lister.AddFolder (System.IO.Path.GetDirectoryName(Application.ExecutablePath), false);
			
            cb.RegisterModule<AppModule>();
            cb.RegisterModule<DX11Module>();

            cb.RegisterType<SeldaVikContext>().SingleInstance();
            cb.RegisterType<TypeConverterRegistry>().SingleInstance();
            cb.RegisterType<GlobalControlLayout>().SingleInstance();

            // A lambda is needed because the context takes a fixed AppMode.Runtime argument
            // besides the logger; the single instance is exposed under both its class and
            // IFlareContext, so both resolve to the same object.
            cb.Register(ctx => new FlareApplicationContext(ctx.Resolve<ILogger>(), AppMode.Runtime))
              .SingleInstance().As<FlareApplicationContext, IFlareContext>();

            cb.RegisterType<Timeline>().SingleInstance();

            cb.RegisterType<TimelineManagerBase>().SingleInstance().As<TimelineManagerBase>().As<TimelineManagerBase>();
            cb.RegisterType<TrackToTextureExporter>().SingleInstance();
            cb.RegisterType<ClipManagerBase>().SingleInstance().As<ClipManagerBase>().As<ClipManagerBase>();
            cb.RegisterType<DefaultTrackNameFactory>().As<ITrackNameFactory>().SingleInstance();


            //Input
            cb.RegisterType<PointerDeviceCollector>().SingleInstance();
            cb.RegisterType<MouseEventCollector>().SingleInstance();

            cb.RegisterType<Project>().SingleInstance();
            cb.RegisterType<ProjectLoader>().SingleInstance();

            cb.RegisterType<MainGraphFactory>().SingleInstance();
            cb.RegisterType<MainGraph>().SingleInstance();
            cb.RegisterType<MainGraphFactory>().SingleInstance();

            //model
            cb.RegisterType<StringParameterConverter>().SingleInstance();
            cb.RegisterType<DefaultParameterFactory>().As<IParameterFactory>().SingleInstance();

            cb.RegisterType<NodeInstanceProvider>().As<INodeInstanceProvider>();
            // Singleton exposed only as IGlobalNodeLister; its INodeBuilder side is not registered
            // as a service, so it cannot be resolved as a builder from this container.
            cb.RegisterType<AppNodeLister>().SingleInstance().As<IGlobalNodeLister>();


            // This IFileSystem uses the "SeldaVik.Player" prefix. It is separate from the ".app"
            // file system that the starter builds for loading the project.
            cb.Register(ctx => new EmbeddedFileSystem(System.Reflection.Assembly.GetExecutingAssembly(), "SeldaVik.Player")).SingleInstance().As<IFileSystem>();

            cb.RegisterType<NullEditor>().As<IScriptEditor>();

            cb.RegisterType<DiagnosticsLogger>().As<ILogger>();
            cb.RegisterType<NullVersionRenamer>().As<IVersionRenamer>();

            cb.RegisterType<MouseEventCollector>().SingleInstance();
            cb.RegisterType<PointerDeviceCollector>().SingleInstance();
            cb.RegisterType<KeyboardDeviceCollector>().SingleInstance();
            cb.RegisterType<OutputWindowCollector>().SingleInstance();
            cb.RegisterType<TypeRegistry>().SingleInstance();

            // Each concrete class implementing ITypeConverterFactory in the listed assemblies is
            // registered under that interface, so resolving a collection of factories yields an
            // instance of each.
            cb.RegisterAssemblyTypes(lister.Assemblies.ToArray())
              .Where(t => typeof(ITypeConverterFactory).IsAssignableFrom(t) && t.IsClass && !t.IsAbstract)
              .As<ITypeConverterFactory>();
            
            this.RootContainer = cb.Build();
        }
    }
}
