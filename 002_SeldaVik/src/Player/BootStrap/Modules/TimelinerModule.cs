/*
 * Registers the timeline, timeline manager and clip manager as single instances under their own
 * types, and DefaultTrackNameFactory as the single ITrackNameFactory that every consumer shares.
 */
namespace SeldaVik.Player.BootStrap.Modules
{
    using SeldaVik.Runtime.Graph;
    using SeldaVik.Runtime.Timeliner;
    using global::Autofac;

    public class TimelinerModule : Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            builder.RegisterType<Timeline>().SingleInstance();
            builder.RegisterType<TimelineManagerBase>().SingleInstance().As<TimelineManagerBase>().As<TimelineManagerBase>();
            builder.RegisterType<ClipManagerBase>().SingleInstance().As<ClipManagerBase>().As<ClipManagerBase>();
            builder.RegisterType<DefaultTrackNameFactory>().As<ITrackNameFactory>().SingleInstance();

        }
    }
}
