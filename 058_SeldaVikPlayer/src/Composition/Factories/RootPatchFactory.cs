/*
 * Supplies RootPatch objects by resolving them from the lifetime scope given to the constructor.
 */
using Autofac;
using SeldaVik.Graph.Model.Root;

namespace SeldaVik.Player.Composition.Factories
{
    public class RootPatchFactory : IRootPatchFactory
    {
        private ILifetimeScope currentscope;

        public RootPatchFactory(ILifetimeScope currentscope)
        {
            this.currentscope = currentscope;
        }

        /// <summary>
        /// Under RootPatchModule's per-dependency registration, each call yields a new RootPatch.
        /// </summary>
        public RootPatch Create()
        {
            return currentscope.Resolve<RootPatch>();
        }
    }
}
