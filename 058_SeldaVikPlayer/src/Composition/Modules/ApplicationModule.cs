/*
 * Registers the player's application services with Autofac, each as a single instance shared
 * across resolves. The application context is built by a lambda that resolves ILogger, so one
 * logger type is picked from the player configuration flags. Renaming and system notification get
 * null implementations.
 */
using System;
using Autofac;
using SeldaVik.Core;
using SeldaVik.Core.Application;
using SeldaVik.Core.Logging;
using SeldaVik.Player;
using SeldaVik.Runtime;
using SeldaVik.Runtime.ControlLayout;

namespace SeldaVik.Player.Composition.Modules
{

    public class ApplicationModule : Module
    {
        /// <summary>
        /// Override to add registrations to the container.
        /// </summary>
        /// <remarks>
        /// Note that the ContainerBuilder parameter is unique to this module.
        /// </remarks>
        /// <param name="builder">The builder through which components can be
        /// registered.</param>
        protected override void Load(ContainerBuilder builder)
        {
            // Registered under both its concrete type and API.IFlareContext, so with
            // SingleInstance both resolve to the same object, created in embedded mode.
            builder.Register(ctx => new FlareApplicationContext(ctx.Resolve<ILogger>(), AppMode.Embedded))
                    .As<FlareApplicationContext>()
                    .As<API.IFlareContext>()
                    .SingleInstance();

            builder.RegisterType<GlobalControlLayout>().SingleInstance();

            // Only one branch runs, so if LogDiagnostics and LogFile are both set, diagnostics
            // wins.
            if (PlayerConfiguration.LogDiagnostics)
            {
                builder.RegisterType(typeof(DiagnosticsLogger)).As<ILogger>().SingleInstance();
            }
            else if(PlayerConfiguration.LogFile)
            {
                builder.RegisterType(typeof(FileLogger)).As<ILogger>().SingleInstance();

            }
            else
            { 
                builder.RegisterType(typeof(NullLogger)).As<ILogger>().SingleInstance();
            }

            builder.RegisterType(typeof(NullVersionRenamer)).As<IVersionRenamer>().SingleInstance();
            builder.RegisterType(typeof(NullSystemNotification)).As<ISystemNotification>().SingleInstance();

            // AsImplementedInterfaces together with AsSelf lets consumers request the service by
            // any interface it implements or by its class, and each request gets the one shared
            // instance.
            builder.RegisterType<SerializationService>().AsImplementedInterfaces().AsSelf().SingleInstance();
            builder.RegisterType(typeof(ApplicationPresenter)).SingleInstance();
            builder.RegisterType(typeof(ApplicationQuitRequest)).SingleInstance();
        }
        
        private class DiagnosticsLogger : ILogger
        {
            public void Log(NotificationSeverity severity, string message)
            {
            }
        }

        private class FileLogger : ILogger
        {
            public void Log(NotificationSeverity severity, string message)
            {
                // Entries below the configured minimum are dropped. Each kept entry is appended as
                // one line, for example "[Warning] : text", to app.log beside the executable, and
                // the file is opened on every call.
                if (severity >= PlayerConfiguration.MinimumNotificationServerity)
                {
                    System.IO.File.AppendAllText(
                        System.IO.Path.Combine(
                            System.IO.Path.GetDirectoryName(System.Windows.Forms.Application.ExecutablePath), "app.log"
                            ),
                        $"[{severity}] : {message}" + Environment.NewLine
                    );
                }
            }
        }
    }
}
