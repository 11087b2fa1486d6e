/*
 * Exposes one CollisionDataSelector, created from the graphics device in the constructor, as a
 * particle selector node. Each call to This writes the has-collided test, the optional
 * collision-count test, its comparison and the reference count onto that same instance and returns
 * it. Callers therefore share one object whose settings follow the latest call, and Dispose frees
 * it.
 */
using System;

using SeldaVik.Core.Attributes;
using SeldaVik.Runtime.Attributes;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Graphics.Direct3D11.Particles;

namespace SeldaVik.Library.Graphics.Direct3D11.Particles
{
    [ServiceImporter]
    public class CollisionDataSelectorNode : IDisposable
    {
        private CollisionDataSelector selector;

        public CollisionDataSelectorNode(Direct3D11GraphicsDevice graphicsDevice)
        {
            selector = new CollisionDataSelector(graphicsDevice);
        }

        [Metadata("flt.library.graphics.direct3d11.particles.selectors.collisiondata",
            "CollisionData",
            "Particles.Selectors",
            SubCategory = "Direct3D11",
            Author = "jdoe",
            Help = "",
            HeaderKey = "particleselector")]
        [Operator(false)]
        public IParticleSelector This( 
            [Default(true)]bool enabled,
            CollisionDataSelectorShaders.HasCollidedTest hasCollidedCheck,
            bool enableCountTest = false,
            CollisionDataSelectorShaders.CollisionCountCompare countComparison = CollisionDataSelectorShaders.CollisionCountCompare.GreaterThan,
            int referenceValue = 1)
        {
            selector.Enabled = enabled;
            selector.HasColliderTestMode = hasCollidedCheck;
            // The comparison and reference count below are assigned even when this is false. With
            // the defaults the count test is off, and GreaterThan with 1 are preset for when it is
            // switched on.
            selector.EnableCollisionCountTest = enableCountTest;
            selector.CollisionCountTestMode = countComparison;
            selector.ReferenceValue = referenceValue;

            return selector;
        }

        public void Dispose()
        {
            selector.Dispose();
        }
    }
}
