/*
 * Builds the Autofac container for the player. Three modules register first, then the
 * application's own services, most as single instances so every consumer shares one project,
 * timeline, graph and application context. Input collectors, the embedded file system, no-op
 * editor and error panel types and a debug-output logger complete the set, and every concrete
 * type-converter factory in the scanned assemblies is added. The built container is exposed as
 * RootContainer.
 */
using Autofac;
using FeralTic.DX11;
using SeldaVik.API;
using SeldaVik.Core;
using SeldaVik.Core.Application;
using SeldaVik.Core.Engine;
using SeldaVik.Core.Input;
using SeldaVik.Core.IO;
using SeldaVik.Core.Graphics.Presentation;
using SeldaVik.Core.Model.Timeliner;
using SeldaVik.Core.Reflection;
using SeldaVik.Graph.Model.Root;
using SeldaVik.Runtime;
using SeldaVik.Runtime.ControlLayout;
using SeldaVik.Runtime.Graph;
using SeldaVik.Runtime.Scripting;
using SeldaVik.Runtime.Serialization;
using SeldaVik.Runtime.Timeliner;
using SeldaVik.Player.Composition.Factories;
using System.CodeDom.Compiler;
using System.Linq;
using System.Windows.Forms;

namespace SeldaVik.App.Bootstrapper
{
    public class CompositionRoot
    {
        /// <summary>
        /// Set once, at the end of the constructor; no registration follows it.
        /// </summary>
        public IContainer RootContainer { get; private set; }


        public CompositionRoot()
        {
            var containerBuilder = new ContainerBuilder();


            // Assemblies loaded in the current domain plus those in the executable's folder are
            // scanned for converter factories at the end.
            var lister = new AssemblyLister();

            lister.AddDomain();
            lister.AddFolder(System.IO.Path.GetDirectoryName(System.Windows.Forms.Application.ExecutablePath), false);

            // In Autofac the last registration of a service is its default, so the registrations
            // below win over any the modules make for the same service.
            containerBuilder.RegisterModule<AppModule>();
            containerBuilder.RegisterModule<SeldaVik.Player.BootStrap.AppModuleCustom>();
            containerBuilder.RegisterModule<DX11Module>();

            containerBuilder.RegisterType<SeldaVikContext>().SingleInstance();
            containerBuilder.RegisterType<TypeConverterRegistry>().SingleInstance();
            containerBuilder.RegisterType<GlobalControlLayout>().SingleInstance();
            // One context, created with the container's logger in embedded mode, serves both as
            // FlareApplicationContext and as IFlareContext.
            containerBuilder.Register(ctx =>
            {
                return new FlareApplicationContext(ctx.Resolve<ILogger>(),
                    AppMode.Embedded);
            }).AsSelf().As<IFlareContext>().SingleInstance();

            containerBuilder.RegisterType<Timeline>().SingleInstance();
            // One manager answers both TimelineManager and TimelineManagerBase, the latter being
            // what AppMainLoop takes.
            containerBuilder.RegisterType<TimelineManager>().SingleInstance().As<TimelineManager>().As<TimelineManagerBase>();
            containerBuilder.RegisterType<TrackToTextureExporter>().SingleInstance();
            containerBuilder.RegisterType<DurationServer>().SingleInstance();
            containerBuilder.RegisterType<SeldaVik.Core.Inputs.SpaceMouse>().SingleInstance();
            containerBuilder.RegisterType<ClipManagerBase>().SingleInstance().As<ClipManagerBase>().As<ClipManagerBase>();
            containerBuilder.RegisterType<DefaultTrackNameFactory>().As<ITrackNameFactory>().SingleInstance();
            containerBuilder.RegisterType<PointerDeviceCollector>().SingleInstance();
            containerBuilder.RegisterType<MouseEventCollector>().SingleInstance();
            containerBuilder.RegisterType<Project>().SingleInstance();
            containerBuilder.RegisterType<PresentationService>().SingleInstance();
            containerBuilder.RegisterType<ProjectPatchEventListener>().SingleInstance();
            containerBuilder.RegisterType<ApplicationPresenter>().SingleInstance();
            containerBuilder.RegisterType<ProjectLoader>().SingleInstance();
            containerBuilder.RegisterType<MainGraphFactory>().SingleInstance();
            containerBuilder.RegisterType<MainGraph>().SingleInstance();
            containerBuilder.RegisterType<MainGraphFactory>().SingleInstance();
            containerBuilder.RegisterType<StringParameterConverter>().SingleInstance();

            // NodeInstanceFactory is not single-instance, so each resolve gets a new provider
            // over the scope it is resolved from.
            containerBuilder.RegisterType<NodeInstanceFactory>().As<INodeInstanceProvider>();
            // Registered only as IGlobalNodeLister, so it cannot be resolved as itself or as
            // INodeBuilder; being single, it receives one INodeInstanceProvider at creation and
            // keeps it.
            containerBuilder.RegisterType<AppNodeLister>().SingleInstance().As<IGlobalNodeLister>();
            containerBuilder.RegisterType<NodeInstanceFactory>().As<INodeInstanceProvider>();

            // Project files are read from resources embedded in this executable under the
            // "SeldaVik.Player" prefix, not from disk.
            containerBuilder.Register(ctx => new EmbeddedFileSystem(System.Reflection.Assembly.GetExecutingAssembly(), "SeldaVik.Player"))
            .SingleInstance()
            .As<IFileSystem>();

            // Editor and error panel are no-op types, with a new instance per resolve.
            containerBuilder.RegisterType<NullEditor>().As<IScriptEditor>();
            containerBuilder.RegisterType<NullErrorPanel>().As<IErrorPanel>();

            // A new logger is made per resolve; it keeps no state.
            containerBuilder.RegisterType<DiagnosticsLogger>().As<SeldaVik.Core.ILogger>();

            containerBuilder.RegisterType<NullVersionRenamer>().As<IVersionRenamer>();


            containerBuilder.RegisterType<MouseEventCollector>().SingleInstance();
            containerBuilder.RegisterType<PointerDeviceCollector>().SingleInstance();
            containerBuilder.RegisterType<KeyboardDeviceCollector>().SingleInstance();
            containerBuilder.RegisterType<OutputWindowCollector>().SingleInstance();

            // One registry, shared by AppNodeLister and anything else that resolves it.
            containerBuilder.RegisterType<TypeRegistry>().SingleInstance();

            // Every concrete class implementing ITypeConverterFactory is registered under that
            // interface, so resolving the collection of factories yields all of them.
            containerBuilder.RegisterAssemblyTypes(lister.Assemblies.ToArray())
                .Where(t => typeof(ITypeConverterFactory).IsAssignableFrom(t) && t.IsClass && !t.IsAbstract)
                .As<ITypeConverterFactory>();

            RootContainer = containerBuilder.Build();

        }
        /// <summary>
        /// Writes "[severity] : message" to the debug listeners; Debug.WriteLine calls are dropped
        /// unless this assembly is built with DEBUG defined.
        /// </summary>
        private class DiagnosticsLogger : ILogger
        {
            public void Log(NotificationSeverity severity, string message)
            {
                System.Diagnostics.Debug.WriteLine($"[{severity}] : {message}");
            }
        }
    }
}
