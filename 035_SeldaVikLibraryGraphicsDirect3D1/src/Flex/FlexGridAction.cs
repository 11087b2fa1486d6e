/*
 * Builds a deferred action that seeds box-shaped particle grids. This stores its inputs in fields
 * and returns Apply as an Action<FlexEnvironmentHost>. The caller later invokes that action with a
 * host, and only then are particles added. Apply calls Generators.CreateParticleGrid once per
 * transform with the stored lower corner, per-axis counts, radius, velocity, inverse mass, rigid
 * settings and jitter. Apply reads the fields when it runs, so every returned action reflects the
 * latest call to This.
 */
using SeldaVik.Core.Collections;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Graphics.Direct3D11.Flex;
using SeldaVik.Runtime;
using SeldaVik.Runtime.Attributes;
using SharpDX;
using System;

namespace SeldaVik.Library.Graphics.Direct3D11.Flex
{
    [ServiceImporter]
    public class FlexGridAction : IDisposable
    {
        private Direct3D11GraphicsDevice graphicsDevice;
        private Spread<Matrix> transforms;
        private Vector3 lowe;
        private int dimx;
        private int dimy;
        private int dimz;
        private float radius;
        private Vector3 velocity;
        private float invMass;
        private bool rigid;
        private float rigidStiffness;
        private bool enabled;
        private bool incrementGroup;
        private float jitter = 0.005f;

        public FlexGridAction(Direct3D11GraphicsDevice graphicsDevice)
        {
            this.graphicsDevice = graphicsDevice;
        }

        [Metadata(
        "flt.library.graphics.direct3d11.particles.flex.grid",
        "Grid",
        category: "Flex",
        SubCategory = "Direct3D11",
        Author = "jmorrow",
        Help = ""
        )]
        [Operator(false)]
        public Action<FlexEnvironmentHost> This(
            Spread<Matrix> transforms,
            Vector3 lower,
            Vector3 velocity,
            int dimx = 5,
            int dimy = 5,
            int dimz = 5,
            float radius = 0.05f,
            float invMass = 1.0f,
            bool rigid = false,
            float rigidStiffness = 1.0f,
            float jitter = 0.005f,
            bool incrementGroup = true,
            bool enabled = true)
        {
            this.transforms = transforms;
            this.lowe = lower;
            this.velocity = velocity;
            this.dimx = dimx;
            this.dimy = dimy;
            this.dimz = dimz;
            this.radius = radius;
            this.invMass = invMass;
            this.rigid = rigid;
            this.rigidStiffness = rigidStiffness;
            this.jitter = jitter;
            this.incrementGroup = incrementGroup;

            this.enabled = enabled;
            return Apply;
        }

        private void Apply(FlexEnvironmentHost host)
        {
            // When disabled, no grid is generated and the group index is left unchanged.
            if (enabled)
            {
                // One grid per slice of transforms; an empty spread seeds nothing.
                for (int i = 0; i < transforms.SliceCount; i++)
                {
                    // dimx, dimy and dimz are passed separately, so the three counts need not be
                    // equal; with the defaults each is 5.
                    Generators.CreateParticleGrid(host, transforms[i], lowe, dimx, dimy, dimz, radius, velocity, invMass, rigid, rigidStiffness, jitter);
                    // With incrementGroup true, NewGroupIndex runs once after each transform's
                    // grid, so each transform's particles are generated before the next call.
                    if (incrementGroup) host.bufferHost.NewGroupIndex();
                }
            }
        }


        public void Dispose()
        {
        }
    }
}
