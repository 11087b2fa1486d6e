/*
 * Registers the project, its loader, the main graph and its factory as single instances, so every
 * component that resolves one of them shares the same object.
 */
namespace SeldaVik.Player.BootStrap.Modules
{
    using SeldaVik.Core.Application;
    using SeldaVik.Core.Engine;
    using SeldaVik.Runtime.Graph;
    using global::Autofac;

    public class GraphModule : Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            builder.RegisterType<Project>().SingleInstance();

            builder.RegisterType<ProjectLoader>().SingleInstance();

            builder.RegisterType<MainGraph>().SingleInstance();
            builder.RegisterType<MainGraphFactory>().SingleInstance();
        }
    }
}
