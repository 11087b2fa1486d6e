/*
 * Holds the colliders in registration order and applies each one, gated by its UpdateProperties,
 * to one shared collider context per call.
 */
using System.Collections.Generic;
using FeralTic.DX11;

namespace EvveTo.Particles
{
    public class ParticleCollisionHandler
    {
        private readonly List<IParticleColliderObject> colliders = new List<IParticleColliderObject>();

        public IEnumerable<IParticleColliderObject> Colliders
        {
            get { return this.colliders; }
        }

        /// <summary>
        /// True once at least one collider is registered; with an empty list Apply does nothing.
        /// </summary>
        public bool HasColliders
        {
            get { return this.colliders.Count > 0; }
        }

        public void RegisterCollider(IParticleColliderObject collider)
        {
            this.colliders.Add(collider);
        }

        public void UnRegisterCollider(IParticleColliderObject collider)
        {
            this.colliders.Remove(collider);
        }

        public void Apply(RenderContext context, ParticleColliderContext colliderContext, float dt)
        {
            foreach (var collider in this.colliders)
            {
                // A null gate applies the collider on every call; a false result skips it for this
                // call only.
                bool canApply = true;
                if (collider.UpdateProperties != null)
                {
                    canApply = collider.UpdateProperties();
                }
                if (canApply)
                {
                    collider.Apply(context, colliderContext);
                }
            }
        }
    }
}
