/*
 * Advances particle state on the GPU each step through one of two paths. With no enabled
 * colliders, it binds delta time and dispatches one integrate shader. With colliders, it first
 * runs an apply-forces pass and resets the collision buffer. It then queues one
 * ColliderRenderCommand per collider inside a "Colliders" group and finally dispatches the
 * collider-aware integrate shader. Shader variants follow whether the collider context's binder
 * holds Mass, Age or CollisionData.
 */
using System.Collections.Generic;

using SeldaVik.Core.Graphics;

namespace SeldaVik.Graphics.Direct3D11.Particles
{
    public class ParticleIntegrator : IParticleIntegrator
    {
        private Direct3D11GraphicsDevice graphicsDevice;

        private IntegratorShaders integratorShaders;
        private ParticleColliderContext colliderContext;

        /// <summary>
        /// Constant buffer passed in by the caller and attached to compute slot 0 before each
        /// integrate dispatch; nothing in this class writes to it.
        /// </summary>
        private DynamicConstantBuffer deltaTimeBuffer;

        public ParticleIntegrator(
            Direct3D11GraphicsDevice graphicsDevice,
            IntegratorShaders integratorShaders,
            ParticleColliderContext colliderContext,
            DynamicConstantBuffer deltaTimeBuffer)
        {
            this.graphicsDevice = graphicsDevice;
            this.integratorShaders = integratorShaders;
            this.colliderContext = colliderContext;
            this.deltaTimeBuffer = deltaTimeBuffer;
        }

        /// <summary>
        /// Integrate.
        /// </summary>
        /// <param name="graphicsContext">Graphics context.</param>
        /// <param name="behaviourContext">Behaviours context.</param>
        /// <param name="enabledColliders">Enabled colliders.</param>
        /// <param name="deltaTime">Delta time.</param> 
        public void Integrate(
            Direct3D11GraphicsContext graphicsContext,
            ParticleBehaviourContext behaviourContext,
            List<IParticleCollider> enabledColliders,
            float deltaTime)
        {
            // An empty collider list takes the simple path. Any count above zero runs the collider
            // sequence below in this fixed order.
            if (enabledColliders.Count > 0)
            {
                graphicsContext.ResourceBindings.AttachConstantBuffer(deltaTimeBuffer, 0, ResourceBindingStageFlags.Compute);

                SetupForColliders(graphicsContext, behaviourContext);

                // Collider settings get this step's deltaTime before any collider command is
                // queued.
                colliderContext.SetSettings(graphicsContext, deltaTime, 20);

                graphicsDevice.CommandEncoder.PushGroupNameOnly("Colliders");

                // One command per enabled collider is pushed, in list order, between the group
                // push and pop.
                for (int i = 0; i < enabledColliders.Count; i++)
                {
                    var command = new ColliderRenderCommand()
                    {
                        Collider = enabledColliders[i],
                        Context = colliderContext,
                    };

                    graphicsDevice.CommandEncoder.PushBaseCommand(command);
                }

                graphicsDevice.CommandEncoder.PopGroup();

                // Slot 0 is set to the delta-time buffer again after the collider commands, right
                // before the integration dispatch.
                graphicsContext.ResourceBindings.AttachConstantBuffer(deltaTimeBuffer, 0, ResourceBindingStageFlags.Compute);

                IntegrateWithCollider(graphicsContext, behaviourContext);
            }
            else
            {
                graphicsContext.ResourceBindings.AttachConstantBuffer(deltaTimeBuffer, 0, ResourceBindingStageFlags.Compute);

                IntegrateSimple(graphicsContext, behaviourContext);
            }
        }

        private void IntegrateSimple(Direct3D11GraphicsContext graphicsContext, ParticleBehaviourContext behaviourContext)
        {
            // Position, Velocity and Force are always read. Age is added to the reads and Mass to
            // the writes only when the collider binder reports them, and the same two flags pick
            // the shader. For example, with Mass present and Age absent, the reads are
            // Position|Velocity|Force, the writes are Mass, and the shader is Integrate(false,
            // true).
            var readRequirements = (ParticleAttribute.Position | ParticleAttribute.Velocity | ParticleAttribute.Force);
            var writeRequirements = ParticleAttribute.None;

            var hasMass = colliderContext.ResourceBinder.HasAttribute(ParticleAttribute.Mass);
            var hasAge = colliderContext.ResourceBinder.HasAttribute(ParticleAttribute.Age);

            if (hasMass)
                writeRequirements |= ParticleAttribute.Mass;

            if (hasAge)
                readRequirements |= ParticleAttribute.Age;

            graphicsContext.SetComputeState(integratorShaders.Integrate(hasAge, hasMass));

            // The binding result stays alive through DispatchAll and is disposed after it.
            var result = behaviourContext.ResourceBinder.Bind(graphicsContext, writeRequirements, 0, readRequirements, 0);

            behaviourContext.DispatchAll(graphicsContext);

            result.Dispose();
        }

        private void SetupForColliders(Direct3D11GraphicsContext graphicsContext, ParticleBehaviourContext behaviourContext)
        {
            // behaviourContext will be bind for write for Velocity, Force attributes
            // and read for other attributes used by apply forces shader

            // also colliderContext will be bind in reverse for read resources 

            // Apply Forces

            var readRequirements = ParticleAttribute.None;

            // Velocity and Force are bound for write on the behaviour context, and Mass, if
            // present, is bound for read on the collider context. Both bindings last through the
            // apply-forces dispatch and are disposed right after it.
            var writeOutput = behaviourContext.ResourceBinder.BindForWrite(graphicsContext, ParticleAttribute.Velocity | ParticleAttribute.Force, 0);

            var hasMass = colliderContext.ResourceBinder.HasAttribute(ParticleAttribute.Mass);

            if (hasMass)
                readRequirements |= ParticleAttribute.Mass;

            var readOutput = colliderContext.ResourceBinder.BindForRead(graphicsContext, readRequirements, 0);

            graphicsContext.SetComputeState(integratorShaders.ApplyForces(hasMass));
            behaviourContext.DispatchAll(graphicsContext);

            writeOutput.Dispose();
            readOutput.Dispose();

            // Reset collision buffer

            graphicsContext.SetComputeState(integratorShaders.ResetCollisionBuffer());
            // The reset shader is dispatched over the collider context, after the force bindings
            // have been released.
            colliderContext.DispatchForIntegration(graphicsContext);
        }

        private void IntegrateWithCollider(Direct3D11GraphicsContext graphicsContext, ParticleBehaviourContext behaviourContext)
        {
            // The reads start as Position|Velocity, and Age and CollisionData are added when the
            // collider binder has them. Those two flags also choose the IntegrateCollider variant.
            var readRequirements = (ParticleAttribute.Position | ParticleAttribute.Velocity);
            var writeRequirements = ParticleAttribute.None;

            var hasAge = colliderContext.ResourceBinder.HasAttribute(ParticleAttribute.Age);
            var hasCollisionData = colliderContext.ResourceBinder.HasAttribute(ParticleAttribute.CollisionData);

            if (hasAge)
                readRequirements |= ParticleAttribute.Age;
            if (hasCollisionData)
                readRequirements |= ParticleAttribute.CollisionData;

            graphicsContext.SetComputeState(integratorShaders.IntegrateCollider(hasAge, hasCollisionData));

            var writeOutput = colliderContext.ResourceBinder.BindForWrite(graphicsContext, readRequirements, 0);
            var readOutput = colliderContext.ResourceBinder.BindForRead(graphicsContext, writeRequirements, 0);
            // The dispatch runs over the collider context, and both bindings are disposed only
            // after it returns.
            colliderContext.DispatchForIntegration(graphicsContext);

            writeOutput.Dispose();
            readOutput.Dispose();
        }
    }
}
