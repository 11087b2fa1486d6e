/*
 * Registers the mouse, pointer, keyboard and output-window collectors as single instances, so all
 * consumers in the container share one collector of each kind.
 */
namespace SeldaVik.Player.BootStrap.Modules
{
    using SeldaVik.Core.Input;
    using global::Autofac;

    public class InputModule : Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            builder.RegisterType<MouseEventCollector>().SingleInstance();
            builder.RegisterType<PointerDeviceCollector>().SingleInstance();
            builder.RegisterType<KeyboardDeviceCollector>().SingleInstance();
            builder.RegisterType<OutputWindowCollector>().SingleInstance();
        }
    }
}
