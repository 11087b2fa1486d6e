/*
 * Presents one WithinSphere selector, created from the graphics device in the constructor, as a
 * node that takes an enabled flag and a SharpDX BoundingSphere. This copies both onto the same
 * instance and returns it, so the sphere from the latest call is the one in effect. Dispose
 * releases the selector.
 */
using System;

using SharpDX;

using SeldaVik.Core.Attributes;
using SeldaVik.Runtime.Attributes;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Graphics.Direct3D11.Particles;

namespace SeldaVik.Library.Graphics.Direct3D11.Particles
{
    using WithinSphere = SeldaVik.Graphics.Direct3D11.Particles.WithinSphere;

    [ServiceImporter]
    public class WithinSphereSelectorNode : IDisposable
    {
        private WithinSphere selector;

        public WithinSphereSelectorNode(Direct3D11GraphicsDevice graphicsDevice)
        {
            selector = new WithinSphere(graphicsDevice);
        }

        [Metadata("flt.library.graphics.direct3d11.particles.selectors.withinsphere",
            "WithinSphere",
            "Particles.Selectors",
            SubCategory = "Direct3D11",
            Author = "jdoe",
            Help = "",
            HeaderKey = "particleselector")]
        [Operator(false)]
        public IParticleSelector This( 
            [Default(true)]bool enabled,
            BoundingSphere boundingSphere)
        {
            selector.Enabled = enabled;
            // BoundingSphere is a struct passed by value, so later changes to the caller's
            // variable reach the selector only when This runs again.
            selector.Sphere = boundingSphere;

            return selector;
        }

        public void Dispose()
        {
            selector.Dispose();
        }
    }
}
