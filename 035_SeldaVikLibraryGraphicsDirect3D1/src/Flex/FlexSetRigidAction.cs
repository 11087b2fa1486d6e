/*
 * Captures a rigid-body pose for later use: the operator stores the index, position, orientation
 * and enabled flag in fields and returns a delegate bound to this instance, which pushes that pose
 * to the host's rigid body host for a given solver when invoked.
 */
using SeldaVik.Core.Attributes;
using SeldaVik.Core.Collections;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Graphics.Direct3D11.Flex;
using SeldaVik.Runtime.Attributes;
using SharpDX;
using System;
using System.ComponentModel.Composition;

namespace SeldaVik.Library.Graphics.Direct3D11.Flex
{
    [ServiceImporter]
    public class FlexSetRigidAction : IDisposable
    {
        private Direct3D11GraphicsDevice graphicsDevice;

        public FlexSetRigidAction(Direct3D11GraphicsDevice graphicsDevice)
        {
            this.graphicsDevice = graphicsDevice;
        }

        private int index;
        private Vector3 position;
        private Quaternion orientation;
        private bool enabled;

        [Metadata("flt.library.graphics.direct3d11.particles.flex.rigidpose", "SetRigid", "Flex", SubCategory = "Direct3D11", Author = "daldetro", Help = "")]
        [Operator(false)]
        public Action<Solver, FlexEnvironmentHost> This(
            int index,
            Vector3 position,
            Quaternion orientation,
            bool enabled = true)
        {
            this.index = index;
            this.position = position;
            this.orientation = orientation;
            this.enabled = enabled;

            // The delegate reads the fields when it runs, so a later call to This changes what an
            // already returned delegate applies.
            return Apply;
        }

        void Apply(
            Solver solver,
            FlexEnvironmentHost host)
        {
            // Disabled actions do nothing when run.
            if (enabled)
                host.rigidBodyHost.SetRigidPose(solver, index, position, orientation);
        }

        public void Dispose()
        {
        }
    }
}
