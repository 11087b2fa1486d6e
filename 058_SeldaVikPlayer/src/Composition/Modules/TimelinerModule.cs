/*
 * Autofac module registering Timeline, TimelineManagerBase and ClipManagerBase as single
 * instances, so the timeline service and every other consumer resolve the same shared timeline and
 * managers.
 */
using Autofac;
using SeldaVik.Runtime.Timeliner;

namespace SeldaVik.Player.Composition.Modules
{
    public class TimelinerModule : Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            builder.RegisterType<Timeline>().SingleInstance();

            builder.RegisterType<TimelineManagerBase>()
                .SingleInstance()
                .As<TimelineManagerBase>()
                .As<TimelineManagerBase>();

            builder.RegisterType<ClipManagerBase>()
                .SingleInstance()
                .As<ClipManagerBase>()
                .As<ClipManagerBase>();
        }
    }
}
