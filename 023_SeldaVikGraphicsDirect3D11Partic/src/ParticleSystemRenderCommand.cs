/*
 * Command structs that the particle system pushes onto the command encoder. Each one captures a
 * context and a single emitter, behaviour, collider or selector. It reports that object's Name and
 * calls into it when executed with a graphics context.
 */
namespace SeldaVik.Graphics.Direct3D11.Particles
{
    /// <summary>
    /// ParticleSystem uses this for behaviours that declare binding requirements; Execute reads
    /// BindingRequirements.Value, so the requirements must be non-null.
    /// </summary>
    public struct BehaviourRenderCommand : IGraphicsCommand
    {
        public ParticleBehaviourContext Context;
        public IParticleBehaviour Behaviour;

        public string Name => Behaviour.Name;

        public void Execute(Direct3D11GraphicsContext graphicsContext)
        {
            // With AutoAttach, the context binds the declared resources before Apply and detaches
            // them afterwards, so the next command starts unbound; otherwise the behaviour binds
            // what it needs itself.
            if (Behaviour.BindingRequirements.Value.AutoAttach)
            {
                Context.ApplyBindingRequirements(graphicsContext, Behaviour.BindingRequirements);
                Behaviour.Apply(graphicsContext, Context);
                Context.DetachBindingRequirements();
            }
            else
            {
                Behaviour.Apply(graphicsContext, Context);
            }
        }
    }

    /// <summary>
    /// Used for behaviours with no binding requirements; nothing is bound on their behalf.
    /// </summary>
    public struct BehaviourDirectRenderCommand : IGraphicsCommand
    {
        public ParticleBehaviourContext Context;
        public IParticleBehaviour Behaviour;

        public string Name => Behaviour.Name;

        public void Execute(Direct3D11GraphicsContext graphicsContext)
        {
            Behaviour.Apply(graphicsContext, Context);
        }
    }

    public struct ColliderRenderCommand : IGraphicsCommand
    {
        public ParticleColliderContext Context;
        public IParticleCollider Collider;

        public string Name => Collider.Name;

        public void Execute(Direct3D11GraphicsContext graphicsContext)
        {
            Collider.Apply(graphicsContext, Context);
        }
    }

    public struct EmitterRenderCommand : IGraphicsCommand
    {
        public ParticleEmitterContext Context;
        public IParticleEmitter Emitter;
        public IParticleEmitterResultHandler ResultHandler;

        public string Name => Emitter.Name;
        /// <summary>
        /// The emitter's result is handed to the result handler, which in ParticleSystem is the
        /// count manager, so the counter reflects what was emitted.
        /// </summary>
        public void Execute(Direct3D11GraphicsContext graphicsContext)
        {
            var result = Emitter.Emit(graphicsContext, Context);
            result.Handle(graphicsContext, ResultHandler);
        }
    }

    public struct SelectionAutoAttachRenderCommand : IGraphicsCommand
    {
        public ParticleSelectorContext Context;
        public IParticleSelector Selector;
        public ParticlesResourceBinder ResourceBinder;

        public string Name => Selector.Name;

        public void Execute(Direct3D11GraphicsContext graphicsContext)
        {
            // Read views and compute write views use separate slot ranges, so both start at slot
            // 0; both are released once the selector has run.
            var read = ResourceBinder.BindForRead(graphicsContext, Selector.BindingRequirements.Value.ReadResources, 0);
            var write = ResourceBinder.BindForWrite(graphicsContext, Selector.BindingRequirements.Value.WriteResources, 0);
            Selector.Apply(graphicsContext, Context);
            read.Dispose();
            write.Dispose();
        }
    }

    public struct SelectionDirectRenderCommand : IGraphicsCommand
    {
        public ParticleSelectorContext Context;
        public IParticleSelector Selector;

        public string Name => Selector.Name;

        public void Execute(Direct3D11GraphicsContext graphicsContext)
        {
            Selector.Apply(graphicsContext, Context);
        }
    }

    public class SelectionDispatchBuilder
    {
        public SelectionDispatchBuilder()
        {

        }
    }
}
