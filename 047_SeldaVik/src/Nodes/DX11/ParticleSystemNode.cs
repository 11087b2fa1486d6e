/*
 * Region node that owns a ParticleRegionHandler built from the render device and the shared
 * EffectManager. Emitters, behaviours, colliders and ParticleSelectionHandler instances connected
 * beneath it are registered with or removed from that handler through the container's sink events.
 * The handler is bound as this node's interface, and its properties are registered with the
 * container so they appear as node parameters.
 */
using System.ComponentModel;
using System.Windows;
using EvveTo;
using EvveTo.Particles;
using FeralTic;
using FeralTic.DX11;
using SeldaVik.API;
using SeldaVik.API.DX11;
using SeldaVik.Core.DX11;
using SeldaVik.DX11;
using SeldaVik.DX11.SceneGraph;
using SeldaVik.Runtime;
using SeldaVik.Runtime.Attributes;
using SharpDX;

namespace SeldaVik.Nodes.DX11
{
    [SceneGraphNode(Name = "Region", Category = "Particles", SystemName = "flt.dx11.sg.particles.region")]
    public class ParticleSystemNode : ISceneGraphNodeInstance
    {

        #region Handlers

        /// <summary>
        /// Created in AssignContainer and used by every sink event. Events that fire before
        /// AssignContainer would find it null.
        /// </summary>
        private ParticleRegionHandler regionHandler;

        #endregion

        public void AssignContainer(ISceneGraphNodeContainer container)
        {
            this.regionHandler = new ParticleRegionHandler(container.RenderDevice, EffectManager.Instance);

            container.AddHandler<IParticleEffectObject>(true);
            // Accepts the handler that ParticleSelectorNode binds, so Selector nodes can be
            // connected under a Region.
            container.AddHandler<ParticleSelectionHandler>(true);

            container.Sink.SubObjectConnected += Sink_SubObjectConnected;
            container.Sink.SubObjectDisconnected += Sink_SubObjectDisconnected;

            container.BindInterface<ParticleRegionHandler>(this.regionHandler);
            // Registers the handler's own properties on the container, so they can be edited like
            // node parameters.
            container.RegisterProperties(this.regionHandler);
        }

        /// <summary>
        /// Each check is independent, so an instance that implements several of these interfaces is
        /// registered in each role.
        /// </summary>
        private void Sink_SubObjectConnected(object instance)
        {
            if (instance is IParticleEmitterObject)
            {
                this.regionHandler.RegisterEmitter((IParticleEmitterObject)instance);
            }
            if (instance is IParticleBehaviourObject)
            {
                this.regionHandler.RegisterBehaviour((IParticleBehaviourObject)instance);
            }
            if (instance is IParticleColliderObject)
            {
                this.regionHandler.RegisterCollider((IParticleColliderObject)instance);
            }
            if (instance is ParticleSelectionHandler)
            {
                // Selector groups are attached as whole handlers, so their behaviours and selector
                // are managed by the ParticleSelectionHandler, not registered here one by one.
                this.regionHandler.AttachSelector((ParticleSelectionHandler)instance);
            }
        }

        private void Sink_SubObjectDisconnected(object instance)
        {
            if (instance is IParticleEmitterObject)
            {
                this.regionHandler.UnRegisterEmitter((IParticleEmitterObject)instance);
            }
            if (instance is IParticleBehaviourObject)
            {
                this.regionHandler.UnRegisterBehaviour((IParticleBehaviourObject)instance);
            }
            if (instance is IParticleColliderObject)
            {
                this.regionHandler.UnRegisterCollider((IParticleColliderObject)instance);
            }
            if (instance is ParticleSelectionHandler)
            {
                this.regionHandler.DetachSelector((ParticleSelectionHandler)instance);
            }
        }

        #region Dispose

        /// <summary>
        /// Left empty. The region handler is not disposed by this node.
        /// </summary>
        public void Dispose()
        {

        }

        #endregion

    }
}
