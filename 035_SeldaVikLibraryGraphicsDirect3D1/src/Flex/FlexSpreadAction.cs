/*
 * Builds a deferred action that copies explicit particle data into the host. This stores the
 * spreads and returns Apply. Apply appends one particle per slice of particles, with the mass and
 * velocity at the same slice. When doSprings is set, it then adds springs from pairs of indices.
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
    public class FlexSpreadAction : IDisposable
    {
        private Direct3D11GraphicsDevice graphicsDevice;
        private Spread<Vector3> particles;
        private Spread<float> mass;
        private Spread<Vector3> velocities;
        private Spread<int> indices;
        private Spread<float> stiffness;
        private bool doSprings;
        private bool enabled;

        public FlexSpreadAction(Direct3D11GraphicsDevice graphicsDevice)
        {
            this.graphicsDevice = graphicsDevice;
        }

        [Metadata(
        "flt.library.graphics.direct3d11.particles.flex.spreadinit",
        "Spread",
        category: "Flex",
        SubCategory = "Init",
        Author = "jmorrow",
        Help = ""
        )]
        [Operator(false)]
        public Action<FlexEnvironmentHost> This(
            Spread<Vector3> particles,
            Spread<float> mass,
            Spread<Vector3> velocities,
            bool doSprings,
            Spread<int> indices,
            Spread<float> stiffness,
            bool enabled = true)
        {
            this.particles = particles;
            this.mass = mass;
            this.velocities = velocities;
            this.indices = indices;
            this.stiffness = stiffness;
            this.enabled = enabled;
            this.doSprings = doSprings;
            return Apply;
        }

        private void Apply(FlexEnvironmentHost host)
        {
            // When disabled, neither particles nor springs are added.
            if (enabled)
            {
                // particles drives the count; mass and velocities are read at the same slice, so
                // they are consumed in step with it.
                for (int i = 0; i < particles.SliceCount; i++)
                {
                    host.bufferHost.Append(particles[i], mass[i], velocities[i]);
                }

                if(doSprings)
                {
                    // indices is read as flat pairs. With 5 slices, 5 / 2 = 2 springs use slices
                    // 0–1 and 2–3, and the odd last index is ignored; spring i takes stiffness[i].
                    for (int i = 0; i < indices.SliceCount / 2; i++)
                    {
                        // The indices are used as given, with no offset by the host's earlier
                        // particle count, so they refer to absolute particle positions in the
                        // host.
                        host.springHost.Append(host.bufferHost.positions, indices[i * 2], indices[i * 2 + 1], stiffness: stiffness[i]);
                    }
                }
            }
        }


        public void Dispose()
        {
        }
    }
}
