/*
 * Runs particle simulation steps as compute passes drawn from one effect: clearing forces,
 * applying forces, resetting collision data and integrating positions. Each method binds the
 * attribute buffers its pass writes through the behaviour context and the shared binder cache,
 * applies the first pass of its technique, dispatches over the particles and then clears the
 * compute stage. No order between the methods is enforced here, because each one binds everything
 * it needs again. Integrate chooses between two techniques depending on whether colliders are
 * present.
 */
using FeralTic.DX11;
using SharpDX.Direct3D11;
using EvveTo.Particles;

namespace EvveTo.Modules.Particles
{
    public class DefaultParticleIntegrator
    {
        readonly EffectInstance shader;
        /// <summary>
        /// Built from the same effect as the passes, so the attribute bindings it makes resolve
        /// against that effect's variables.
        /// </summary>
        readonly ParticleEffectBinderCache binderCache;

        /// <summary>
        /// Bound to the DELTATIME semantic. Integrate sets it on every call, before choosing a
        /// branch.
        /// </summary>
        readonly EffectScalarVariable deltaTimeVariable;
     
        /// <summary>
        /// Attaches collider data to the effect, in ClearCollisionBuffer and in Integrate's
        /// collider branch.
        /// </summary>
        ParticleColliderContext.ColliderShaderBinder colliderBinder;
      

        /// <summary>
        /// Each pass is the first pass of the technique with the same name, looked up once in the
        /// constructor.
        /// </summary>
        EffectPass ClearForcesPass;
        EffectPass ApplyForcesPass;
       

        EffectPass ResetCollisionBufferPass;
        EffectPass IntegrateColliderPass;
      

        EffectPass IntegrateForcePass;
      

        public DefaultParticleIntegrator(EffectInstance shader)
        {
            this.shader = shader;
            this.binderCache = new ParticleEffectBinderCache(shader);
            this.deltaTimeVariable = this.shader.GetVariableBySemantic("DELTATIME").AsScalar();
            this.colliderBinder = new ParticleColliderContext.ColliderShaderBinder(shader);
            this.ClearForcesPass = shader.Effect.GetTechniqueByName("ClearForces").GetPassByIndex(0);
            this.ApplyForcesPass = shader.Effect.GetTechniqueByName("ApplyForces").GetPassByIndex(0);
            this.ResetCollisionBufferPass = shader.Effect.GetTechniqueByName("ResetCollisionBuffer").GetPassByIndex(0);
            this.IntegrateColliderPass = shader.Effect.GetTechniqueByName("IntegrateCollider").GetPassByIndex(0);
            this.IntegrateForcePass = shader.Effect.GetTechniqueByName("IntegrateForce").GetPassByIndex(0);
        }


        /// <summary>
        /// Applies the count buffer first, then binds Force for writing. RotationForce is bound
        /// only when the particle system has that attribute. Every dispatch in this class passes 64
        /// to DispatchAll.
        /// </summary>
        public void ClearForces(RenderContext context, ParticleBehaviourContext behaviourContext)
        {
            behaviourContext.ApplyCountBuffer(binderCache, shader);
            behaviourContext.BindForWrite(binderCache, ParticleAttribute.Force, false);
            if(behaviourContext.HasAttribute(ParticleAttribute.RotationForce))
            {
                behaviourContext.BindForWrite(binderCache, ParticleAttribute.RotationForce, false);
            }
            ClearForcesPass.Apply(context.Context);
            behaviourContext.DispatchAll(context, 64);
            context.CleanUpCS();
        }

        public void ApplyForces(RenderContext context, ParticleBehaviourContext behaviourContext)
        {
            // Force and Velocity are bound together because this pass writes both.
            behaviourContext.BindForWrite(binderCache, ParticleAttribute.Force | ParticleAttribute.Velocity, false);
            behaviourContext.ApplyCountBuffer(binderCache, shader);

            // The rotation pair is bound only when RotationForce exists, so particles without
            // rotation skip it.
            if (behaviourContext.HasAttribute(ParticleAttribute.RotationForce))
            {
                behaviourContext.BindForWrite(binderCache, ParticleAttribute.RotationForce | ParticleAttribute.RotationVelocity, false);
            }

            ApplyForcesPass.Apply(context.Context);
            behaviourContext.DispatchAll(context, 64);
            context.CleanUpCS();
        }

        /// <summary>
        /// Here the dispatch comes from the collider context rather than the behaviour context, and
        /// no count buffer is applied. CollisionData is bound only when the particles carry it.
        /// </summary>
        public void ClearCollisionBuffer(RenderContext context, ParticleColliderContext colliderContext, ParticleBehaviourContext bContext)
        {
            colliderContext.AttachCollider(colliderBinder);
            if (bContext.HasAttribute(ParticleAttribute.CollisionData))
            {
                bContext.BindForWrite(binderCache, ParticleAttribute.CollisionData, false);
            }
            ResetCollisionBufferPass.Apply(context.Context);
            colliderContext.DispatchAll(context, 64);
            context.CleanUpCS();
        }

        public void Integrate(RenderContext context, ParticleBehaviourContext behaviourContext, ParticleColliderContext colliderContext, bool hasColliders, float dt)
        {
            // Set before branching so both techniques read the same time step.
            deltaTimeVariable.Set(dt);

            // The collider branch binds Position and Velocity plus optional RotationVelocity,
            // CollisionData and Age. It applies no count buffer and does not bind Force.
            if (hasColliders)
            {
                colliderContext.AttachCollider(colliderBinder);
                behaviourContext.BindForWrite(binderCache, ParticleAttribute.Position | ParticleAttribute.Velocity, false);
                if (behaviourContext.HasAttribute(ParticleAttribute.RotationVelocity))
                {
                    behaviourContext.BindForWrite(binderCache, ParticleAttribute.RotationVelocity, false);
                }
                if (behaviourContext.HasAttribute(ParticleAttribute.CollisionData))
                {
                    behaviourContext.BindForWrite(binderCache, ParticleAttribute.CollisionData, false);
                }
                if (behaviourContext.HasAttribute(ParticleAttribute.Age))
                {
                    behaviourContext.BindForWrite(binderCache, ParticleAttribute.Age, false);
                }
                IntegrateColliderPass.Apply(context.Context);

            }
            else
            {
                // Without colliders, Force is bound together with Position and Velocity. When
                // RotationVelocity exists, the rotation force is bound with it.
                behaviourContext.ApplyCountBuffer(binderCache, shader);
                behaviourContext.BindForWrite(binderCache, ParticleAttribute.Position | ParticleAttribute.Velocity | ParticleAttribute.Force, false);
                if (behaviourContext.HasAttribute(ParticleAttribute.RotationVelocity))
                {
                    behaviourContext.BindForWrite(binderCache, ParticleAttribute.RotationForce | ParticleAttribute.RotationVelocity, false);
                }

                if (behaviourContext.HasAttribute(ParticleAttribute.Age))
                {
                    behaviourContext.BindForWrite(binderCache, ParticleAttribute.Age, false);
                }

                IntegrateForcePass.Apply(context.Context);
            }
            // Both branches dispatch over the behaviour context's particles, then unbind the
            // compute stage.
            behaviourContext.DispatchAll(context, 64);
            context.CleanUpCS();
        }
       

    }
}
