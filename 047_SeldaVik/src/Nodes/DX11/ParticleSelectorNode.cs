/*
 * Selector node that gathers the behaviours, colliders and single selector connected beneath it
 * into a ParticleSelectionHandler, and binds that handler on its container. The Region node in
 * this document attaches such handlers when they connect under it. Connection and disconnection
 * events from the container's sink are routed by interface. A single instance that implements
 * several interfaces is registered under each one.
 */
using System.ComponentModel;
using System.Windows;
using EvveTo;
using EvveTo.Particles;
using FeralTic;
using FeralTic.DX11;
using SeldaVik.API.DX11;
using SeldaVik.Core.DX11;
using SeldaVik.DX11.SceneGraph;
using SeldaVik.Runtime;
using SeldaVik.Runtime.Attributes;
using SharpDX;

namespace SeldaVik.Nodes.DX11
{
    [SceneGraphNode(Name = "Selector", Category = "Particles", SystemName = "flt.dx11.sg.particles.selector")]
    public class ParticleSelectorNode : ISceneGraphNodeInstance
    {

        #region Handlers

        /// <summary>
        /// Created in AssignContainer and shared with parents through BindInterface. The sink
        /// events below keep its contents in step with connected children.
        /// </summary>
        private ParticleSelectionHandler selectionHandler;       

        #endregion

        public void AssignContainer(ISceneGraphNodeContainer container)
        {
            this.selectionHandler = new ParticleSelectionHandler();

            // Declares the child interfaces this node accepts: behaviours with true and selectors
            // with false.
            container.AddHandler<IParticleBehaviourObject>(true);
            container.AddHandler<IParticleSelectorObject>(false);

            // The handlers must be subscribed before children connect, because registration
            // happens only in these events.
            container.Sink.SubObjectConnected += Sink_SubObjectConnected;
            container.Sink.SubObjectDisconnected += Sink_SubObjectDisconnected;

            container.BindInterface<ParticleSelectionHandler>(this.selectionHandler);
        }

        private void Sink_SubObjectConnected(object instance)
        {
            if (instance is IParticleBehaviourObject)
            {
                this.selectionHandler.RegisterBehaviour((IParticleBehaviourObject)instance);
            }
            if (instance is IParticleColliderObject)
            {
                this.selectionHandler.RegisterCollider((IParticleColliderObject)instance);
            }
            if (instance is IParticleSelectorObject)
            {
                // Holds only one selector at a time. A newly connected selector replaces the
                // previous one.
                this.selectionHandler.Selector = (IParticleSelectorObject)instance;
            }           
        }

        private void Sink_SubObjectDisconnected(object instance)
        {
            if (instance is IParticleBehaviourObject)
            {
                this.selectionHandler.UnRegisterBehaviour((IParticleBehaviourObject)instance);
            }
            if (instance is IParticleColliderObject)
            {
                this.selectionHandler.UnRegisterCollider((IParticleColliderObject)instance);
            }
            if (instance is IParticleSelectorObject)
            {
                // Any selector disconnect sets the handler's Selector to null.
                this.selectionHandler.Selector = null;
            }
        }

        #region Dispose

        /// <summary>
        /// Left empty. The event subscriptions and the selection handler are not released here.
        /// </summary>
        public void Dispose()
        {

        }

        #endregion

    }
}
