/*
 * Base for scene-graph nodes that each wrap one particle emitter of type T. Assigning a container
 * caches its render device and context, lets the subclass build Emitter in InitializeBehaviour,
 * then publishes that emitter to the container as IParticleEmitterObject.
 */
using SeldaVik.API.DX11;
using FeralTic.DX11;
using SeldaVik.Runtime;
using EvveTo.Particles;

namespace SeldaVik.DX11.Nodes
{
    public abstract class AbstractParticleEmitterNode<T> : ISceneGraphNodeInstance
        where T : EvveTo.Particles.IParticleEmitterObject
    {

        #region ISceneGraphNodeInstance Members
        protected ISceneGraphNodeContainer Container { get; private set; }
        protected T Emitter { get; set; }
        protected RenderDevice RenderDevice { get; private set; }
        protected RenderContext RenderContext { get; private set; }

        /// <summary>
        /// InitializeBehaviour must run before BindInterface because subclasses create Emitter
        /// there; binding first would publish an unset emitter.
        /// </summary>
        public void AssignContainer(ISceneGraphNodeContainer container)
        {
            this.Container = container;
            this.RenderContext = container.RenderContext;
            this.RenderDevice = container.RenderDevice;
            InitializeBehaviour(container.RenderDevice);
            this.Container.BindInterface<IParticleEmitterObject>(this.Emitter);

        }

        protected virtual void OnDispose() { }

        public void Dispose()
        {
            // Subclass cleanup runs first, while Emitter still exists; the null-conditional skips
            // an emitter that is null or not IDisposable.
            this.OnDispose();
            (this.Emitter as System.IDisposable)?.Dispose();
        }
        #endregion

        protected abstract void InitializeBehaviour(RenderDevice device);

    }
}
