/*
 * Scene-graph node that wraps the StrandFormer particle behaviour. It exposes Enabled and Amount
 * parameters and watches the container's sink for a transform input. Before each update, the
 * callback copies Enabled and Amount into the behaviour's properties, along with the connected
 * transform's matrix or identity when none is connected. It then returns Enabled to decide whether
 * the behaviour runs.
 */
using SDX=SharpDX;
using FeralTic.DX11;
using FeralTic.DX11.Resources;

using EvveTo.Particles;
using EvveTo;

namespace SeldaVik.DX11.Nodes
{
    [SeldaVik.API.DX11.SceneGraphNode(Name="StrandFormer", SystemName="flt.dx11.sg.particles.fx.strandformer",  Category = "Particles", SubCategory = "Behaviours")]
    public class StrandFormerNode : AbstractParticleBehaviourNode<EvveTo.Particles.StrandFormer>
    {
        /// <summary>
        /// Node parameters. They are read only inside the update callback.
        /// </summary>
        SeldaVik.API.INodeParameter<bool> enabled;
        SeldaVik.API.INodeParameter<float> strength;
        /// <summary>
        /// The last connected object that implements ITransformObject, or null when there is none.
        /// </summary>
        SeldaVik.DX11.Interfaces.ITransformObject fieldtransform;

        protected override void InitializeBehaviour(RenderDevice device)
        {
            this.Behaviour = new StrandFormer();
            this.Behaviour.Initialize(device, SeldaVik.DX11.EffectManager.Instance);
            // Registers the input type for the container's handler. The sink events below keep
            // only objects that implement ITransformObject.
            this.Container.AddHandler<SeldaVik.DX11.Interfaces.IRenderableControllerObject>(false);


            var sink = this.Container.Sink;

            sink.SubObjectConnected += Sink_SubObjectConnected;
            sink.SubObjectDisconnected += Sink_SubObjectDisconnected;
            // Enabled defaults to false, so the behaviour does nothing until it is switched on.
            enabled = this.Container.CreateParameter("Enabled", false);
            strength = this.Container.CreateParameter("Amount", 1.0f);


            this.Behaviour.UpdateProperties = () =>
            {
                this.Behaviour.Properties.Enabled = this.enabled.Value;
                this.Behaviour.Properties.Amount = this.strength.Value;
                // The matrix is read on every update, so changes to the connected transform take
                // effect without reconnecting.
                this.Behaviour.Properties.Transform = this.fieldtransform != null ? this.fieldtransform.Matrix : SDX.Matrix.Identity;
                // The callback reports only Enabled, so the behaviour can run with no transform
                // connected, using identity.
                return this.Behaviour.Properties.Enabled ;
            };
        }

        private void Sink_SubObjectDisconnected(object instance)
        {
            // Any disconnected ITransformObject clears the field, even if it is not the one
            // currently stored. Other objects are ignored.
            if(instance is SeldaVik.DX11.Interfaces.ITransformObject)
            {
                this.fieldtransform=null;
            }
        }

        private void Sink_SubObjectConnected(object instance)
        {
            // Objects that do not implement ITransformObject are ignored, and a later transform
            // replaces an earlier one.
            if (instance is SeldaVik.DX11.Interfaces.ITransformObject)
            {
                this.fieldtransform = (SeldaVik.DX11.Interfaces.ITransformObject)instance;
            }
        }
    }
}
