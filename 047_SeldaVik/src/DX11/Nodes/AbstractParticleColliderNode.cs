/*
 * Base for particle collider nodes: it stores the container, adds the shared Enabled toggle, has
 * the subclass build its collider, then publishes that collider as an IParticleColliderObject;
 * Dispose releases the collider only if it is disposable.
 */
using EvveTo.Particles;
using SeldaVik.API.DX11;
using SeldaVik.DX11.Interfaces;
using SeldaVik.DX11.SceneGraph;
using SeldaVik.Runtime;

namespace SeldaVik.DX11.Nodes
{
    public abstract partial class AbstractParticleColliderNode<T> : ISceneGraphNodeInstance where T :IParticleColliderObject
    {
        protected ISceneGraphNodeContainer Container { get; private set; }

        protected T Collider { get; set; }

        protected SeldaVik.API.INodeParameter<bool> enabled;

        public void AssignContainer(API.DX11.ISceneGraphNodeContainer container)
        {
            this.Container = container;
            this.enabled = container.CreateParameter<bool>("Enabled", true);

            InitializeCollider(container.RenderDevice);

            // Bound after InitializeCollider so the published object is the collider the subclass
            // just assigned, not the default value.
            this.Container.BindInterface<IParticleColliderObject>(Collider);
        }

        protected abstract void InitializeCollider(FeralTic.DX11.RenderDevice device);

        public void Dispose()
        {
            (this.Collider as System.IDisposable)?.Dispose();
        }
    }
}
