/*
 * Autofac module registering OutputWindowCollector as one instance shared by all resolutions in
 * the container.
 */
using Autofac;
using SeldaVik.Core.Input;

namespace SeldaVik.Player.Composition.Modules
{
    public class InputModule : Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            builder.RegisterType<OutputWindowCollector>().SingleInstance();
        }
    }
}
