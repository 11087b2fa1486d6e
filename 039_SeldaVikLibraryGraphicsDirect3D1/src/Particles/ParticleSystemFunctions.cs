/*
 * Static helper nodes that read buffers, dispatchers and collision data from a particle system,
 * and pair a selector with behaviours. Each reader returns null when no particle system is given.
 * The two Split methods copy struct fields into separate outputs.
 */
using System.Collections.Generic;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Graphics.Direct3D11.Particles;
using SeldaVik.Runtime.Attributes;
using SharpDX;

namespace SeldaVik.Library.Graphics.Direct3D11.Particles
{
    [FunctionLibrary("Particles")]
    public class ParticleSystemFunctions
    {
        /// <summary>
        /// Returns the read view for one attribute, Position by default, or null when the system is
        /// missing or lacks that attribute.
        /// </summary>
        [Metadata("flt.library.graphics.direct3d11.particles.getbufferview", "GetBufferView", "Particles", SubCategory = "Direct3D11", Author = "jdoe", Help = "")]
        [Operator(false)]
        public static StructuredBufferReadView GetBuffer(
            ParticleReader particleSystem, 
            ParticleAttribute attribute = ParticleAttribute.Position)
        {
            if (particleSystem != null && particleSystem.HasAttribute(attribute))
                return particleSystem.GetReadView(attribute);
            return null;
        }

        [Metadata("flt.library.graphics.direct3d11.particles.getdispatcher", "GetDispatcher", "Particles", SubCategory = "Direct3D11", Author = "jdoe", Help = "")]
        [Operator(false)]
        public static Dispatcher GetDispatcher(
            ParticleReader particleSystem)
        {
            // The dispatcher comes from the system's count handler and targets the emitted
            // particles.
            if (particleSystem != null)
                return particleSystem.CountHandler.GetDispatcherForEmitted();
            return null;
        }

        /// <summary>
        /// Bundles a selector with the collected behaviours into a new object on each call; neither
        /// input is checked for null.
        /// </summary>
        [Metadata("flt.library.graphics.direct3d11.particles.selection", "Selection", "Particles", SubCategory = "Direct3D11", Author = "jdoe", Help = "")]
        [Operator(false)]
        public static ParticleBehaviourWithSelection Selection(
            IParticleSelector selector,
            [DataCollector]
            IReadOnlyList<IParticleBehaviour> behaviours)
        {
            return new ParticleBehaviourWithSelection()
            {
                Selection = selector,
                Behaviours = behaviours
            };
        }

        /// <summary>
        /// Returns the system's collision info view, or null when no system is given.
        /// </summary>
        [Metadata("flt.library.graphics.direct3d11.particles.getcollisioninfo", "GetCollisionInfo", "Particles", SubCategory = "Direct3D11", Author = "jdoe", Help = "")]
        [Operator(false)]
        public static StructuredBufferReadView GetCollisionInfo(ParticleReader particleSystem)
        {
            if(particleSystem != null)
                return particleSystem.GetCollisionInfo();
            return null;
        }

        /// <summary>
        /// Overload of GetCollisionInfo taking a struct; it splits one collider record into
        /// distance, normal and restitution.
        /// </summary>
        [Metadata("flt.library.graphics.direct3d11.particles.unpackcollision", "Split", "CollisionInfo", SubCategory = "Direct3D11", Author = "jdoe", Help = "")]
        [Operator(false)]
        [Slicewise(false)]
        public static void GetCollisionInfo(colliderInfoInternal ci, out float distance, out Vector3 normal, out float restitution)
        {
            distance = ci.distanceToCollider;
            normal = ci.colliderNormal;
            restitution = ci.colliderRestitution;
        }

        /// <summary>
        /// Splits one collision record. The outputs are assigned in a different order from the
        /// parameters, and the reflection vector is emitted as collisionVector.
        /// </summary>
        [Metadata("flt.library.graphics.direct3d11.particles.unpackcollisiondata", "Split", "CollisionData", SubCategory = "Direct3D11", Author = "jdoe", Help = "")]
        [Operator(false)]
        [Slicewise(false)]
        public static void GetCollisionData(CollisionDataInternal ci, out int collisionCount, out Vector3 collisionPosition, out int hasCollided, out Vector3 collisionVector)
        {
            collisionCount = (int)ci.collisionCount;
            collisionPosition = ci.collisionPosition;
            collisionVector = ci.collisionReflection;
            hasCollided = ci.hasCollided;
        }

    }
}
