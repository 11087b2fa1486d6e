/*
 * Builds a deferred particle-seeding action for the Flex environment. This copies its inputs into
 * fields and returns the Apply method as an Action<FlexEnvironmentHost>, so nothing is seeded
 * until a caller invokes that action with a host. Apply adds one particle circle per transform
 * through Generators.CreateParticleCircle, using the stored lower corner, dim, radius, velocity,
 * inverse mass, rigid settings and jitter. Apply reads the fields at the time it runs, so a
 * returned action always uses the values from the most recent call to This.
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
    public class FlexCircleAction : IDisposable
    {
        private Direct3D11GraphicsDevice graphicsDevice;
        private Spread<Matrix> transforms;
        private Vector3 lowe;
        private int dim;
        private float radius;
        private Vector3 velocity;
        private float invMass;
        private bool rigid;
        private float rigidStiffness;
        private bool enabled;
        private bool incrementGroup;
        private float jitter = 0.005f;

        public FlexCircleAction(Direct3D11GraphicsDevice graphicsDevice)
        {
            this.graphicsDevice = graphicsDevice;
        }

        [Metadata(
        "flt.library.graphics.direct3d11.particles.flex.circle",
        "Circle",
        category: "Flex",
        SubCategory = "Init",
        Author = "jmorrow",
        Help = ""
        )]
        [Operator(false)]
        public Action<FlexEnvironmentHost> This(
            Spread<Matrix> transforms,
            Vector3 lower,
            Vector3 velocity,
            int dim = 5 ,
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
            this.dim = dim;
            this.radius = radius;
            this.invMass = invMass;
            this.rigid = rigid;
            this.rigidStiffness = rigidStiffness;
            this.jitter = jitter;
            this.enabled = enabled;
            this.incrementGroup = incrementGroup;
            return Apply;
        }

        private void Apply(FlexEnvironmentHost host)
        {
            // When disabled, Apply returns without touching the host, so this action adds nothing.
            if (enabled)
            {
                // One circle per slice of transforms; an empty spread seeds nothing.
                for (int i = 0; i < transforms.SliceCount; i++)
                {
                    Generators.CreateParticleCircle(host, transforms[i], lowe, dim, radius, velocity, invMass, rigid, rigidStiffness, jitter);
                    // With incrementGroup true, NewGroupIndex is called once after each
                    // transform's circle, so three transforms give three calls. With false, all
                    // circles are generated with no call in between.
                    if (incrementGroup) host.bufferHost.NewGroupIndex();
                }
            }
        }


        public void Dispose()
        {
        }
    }
}
