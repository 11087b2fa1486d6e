/*
 * Registers application-level services with Autofac for embedded playback. The context, control
 * layout and splash form are single instances. FlareApplicationContext is built from the resolved
 * ILogger with AppMode.Embedded and is exposed as both its class and IFlareContext, so both
 * resolve to one object. The editor, logger and version renamer get a new instance on each
 * resolve.
 */
using Autofac;
using SeldaVik.Core;
using SeldaVik.Runtime;
using SeldaVik.Runtime.ControlLayout;
using SeldaVik.Runtime.Scripting;
using SeldaVik.Core.Application;
using SeldaVik.Player.BootStrap.Misc;
using System.Reflection;
using System.Windows.Forms;
using SeldaVik.API;

namespace SeldaVik.Player.BootStrap.Modules
{
    public class ApplicationContextModule : Autofac.Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            builder.RegisterType<SeldaVikContext>().SingleInstance();
            builder.Register((ctx) =>
            {
                return new FlareApplicationContext(ctx.Resolve<ILogger>(), AppMode.Embedded);
            }).SingleInstance().As<FlareApplicationContext>().As<IFlareContext>();

            builder.RegisterType<GlobalControlLayout>().SingleInstance();


            builder.RegisterType<NullEditor>().As<IScriptEditor>();
            builder.RegisterType<DiagnosticsLogger>().As<ILogger>();

            builder.RegisterType<NullVersionRenamer>().As<IVersionRenamer>();

            builder.RegisterType<FormWithSplashScreen>().SingleInstance();

        }

        private class DiagnosticsLogger : ILogger
        {
            public void Log(NotificationSeverity severity, string message)
            {
                // Only errors reach the user, as a modal message box; all other severities are
                // dropped.
                if (severity == NotificationSeverity.Error)
                {
                    MessageBox.Show(message); 
                }
            }
        }
    }
}
