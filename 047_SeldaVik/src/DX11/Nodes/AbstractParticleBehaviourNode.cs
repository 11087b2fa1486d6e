/*
 * Base for scene graph nodes that wrap one particle behaviour. AssignContainer stores the
 * container, lets the subclass build Behaviour, then binds it as the node's
 * IParticleBehaviourObject; Dispose releases it.
 */
using System;
using EvveTo;
using EvveTo.Particles;
using FeralTic.DX11;
using SeldaVik.API.DX11;
using SeldaVik.Core.DX11;
using SeldaVik.DX11;
using SeldaVik.DX11.Interfaces;
using SeldaVik.DX11.SceneGraph;

namespace SeldaVik.DX11.Nodes
{
    public abstract class AbstractParticleBehaviourNode<T> : ISceneGraphNodeInstance where T: IParticleBehaviourObject
    {
        protected abstract void InitializeBehaviour(RenderDevice device);

        protected ISceneGraphNodeContainer Container { get; private set; }

        protected T Behaviour { get; set; }

        public void AssignContainer(ISceneGraphNodeContainer container)
        {
            this.Container = container;
            // Container is set first because subclass InitializeBehaviour code reads it.
            // InitializeBehaviour must assign Behaviour before the bind below.
            InitializeBehaviour(container.RenderDevice);
            Container.BindInterface<IParticleBehaviourObject>(this.Behaviour);
        }

        public void Dispose()
        {
            // The behaviour owns its shader instances.
            var disposable = this.Behaviour as IDisposable;
            if (disposable != null)
            {
                disposable.Dispose();
            }
        }
    }
}
