using Autofac;
using SeldaVik.Core.Library;
using SeldaVik.Core.Logging;
using SeldaVik.Runtime;
using SeldaVik.Runtime.Graph;

namespace SeldaVik.Player.BootStrap
{
    /// <summary>
    /// The player's own services beside AppModule's nodes: where notifications go (nowhere: the
    /// player has no notification panel), and the content library and loader that asset nodes load
    /// from.
    /// </summary>
    public class AppModuleCustom : Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            builder.RegisterType<DefaultParameterFactory>().As<IParameterFactory>().SingleInstance();
            builder.RegisterType<NullSystemNotification>().As<ISystemNotification>().SingleInstance();
            builder.RegisterType<ContentLibrary>().SingleInstance();
            builder.RegisterType<ContentLoader>().SingleInstance();
        }
    }
}
