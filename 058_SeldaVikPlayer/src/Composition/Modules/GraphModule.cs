/*
 * Autofac module registering the project, its loader, the main graph and its factory as single
 * instances, so every resolution in the container shares one object of each.
 */
using Autofac;
using SeldaVik.Core.Application;
using SeldaVik.Core.Engine;
using SeldaVik.Runtime.Graph;

namespace SeldaVik.Player.Composition.Modules
{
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
