/*
 * Provides a solver action that sets rigid-body stiffness. This stores the stiffness and the
 * enabled flag, then returns a delegate bound to Apply. Apply reads those fields only when it is
 * invoked, so a later call to This changes what earlier delegates apply.
 */
using SeldaVik.Graphics.Direct3D11.Flex;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Runtime.Attributes;
using SharpDX;
using System;

namespace SeldaVik.Library.Graphics.Direct3D11.Flex {
    [ServiceImporter]
    public class FlexSetStiffnessAction : IDisposable
    {
        private Direct3D11GraphicsDevice graphicsDevice;
        private float stiffness;
        private bool enabled;

        public FlexSetStiffnessAction(Direct3D11GraphicsDevice graphicsDevice)
        {
            this.graphicsDevice = graphicsDevice;
        }

        [Metadata("flt.library.graphics.direct3d11.particles.flex.rigidstiffness", "SetRigidStiffness", "Flex", SubCategory = "Direct3D11", Author = "jdoe", Help = "")]
        [Operator(false)]
        public Action<Solver, FlexEnvironmentHost> This(float rigidStiffness = 1, bool enabled = true)
        {
            this.stiffness = rigidStiffness;
            this.enabled = enabled;
            return new Action<Solver, FlexEnvironmentHost>(Apply);
        }

        private void Apply(Solver solver, FlexEnvironmentHost host)
        {
            // While disabled, the action returns early and leaves the solver's stiffness
            // unchanged.
            if (!enabled) return;
            host.rigidBodyHost.UpdateStiffness(solver, stiffness);
        }

        public void Dispose()
        {
            
        }
    }
}
