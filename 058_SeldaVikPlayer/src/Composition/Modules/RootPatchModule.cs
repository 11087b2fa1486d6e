/*
 * Autofac module registering RootPatch and RootPatchFactory per dependency, so each resolution,
 * including each factory Create call, gets a new object; the factory is exposed as
 * IRootPatchFactory.
 */
using Autofac;
using SeldaVik.Graph.Model.Root;
using SeldaVik.Player.Composition.Factories;

namespace SeldaVik.Player.Composition.Modules
{
    public class RootPatchModule : Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            builder.RegisterType<RootPatch>()
                .InstancePerDependency();

            builder.RegisterType<RootPatchFactory>()
                .As<IRootPatchFactory>()
                .InstancePerDependency();
        }
    }
}
