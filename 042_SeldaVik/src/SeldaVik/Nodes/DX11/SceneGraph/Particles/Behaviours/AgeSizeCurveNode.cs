/*
 * Supplies an AgeSizeCurve behaviour with a 1D curve texture from a connected resource, following
 * the same steps as AgeColorNode. It creates and initializes the behaviour, accepts
 * IResourceObject connections, registers the properties allowed by EvveToAllowProperty, then
 * installs an update delegate. The handlers hold the latest connected resource, and the delegate
 * refreshes it on each run.
 */
using SeldaVik.API.DX11;
using SeldaVik.DX11;
using SeldaVik.DX11.Interfaces;
using SeldaVik.DX11.SceneGraph;
using FeralTic.DX11;
using FeralTic.DX11.Resources;
using EvveTo;
using EvveTo.Particles;
using System.Reflection;

namespace SeldaVik.Nodes.DX11.SceneGraph.Particles.Behaviours
{
    [SceneGraphNode(Name = "AgeSizeCurve", Category = "Particles", SubCategory = "Behaviours", SystemName = "flt.dx11.sg.particles.fx.agesizecurve")]
    public class AgeSizeCurveNode: AbstractParticleBehaviourNode<AgeSizeCurve>
    {
        IResourceObject curve;
        protected override void InitializeBehaviour(RenderDevice device)
        {
            this.Behaviour = new AgeSizeCurve();
            this.Behaviour.Initialize(device, ShaderManager.Instance);
            this.Container.AddHandler<IResourceObject>(false);
            this.Container.Sink.SubObjectConnected += new SubObjectConnectionDelegate(Sink_SubObjectConnected);
            this.Container.Sink.SubObjectDisconnected += new SubObjectConnectionDelegate(Sink_SubObjectDisconnected);
            
            this.Container.RegisterProperties<AgeSizeCurve.AgeSizeCurveProperties>(this.Behaviour.Properties,
                (PropertyInfo pi) => pi.EvveToAllowProperty(),
                null);

            // Returns Enabled only when a curve is connected; otherwise it falls through to false
            // without touching Curve.
            this.Behaviour.UpdateProperties = delegate()
            {
                if (this.curve != null)
                {
                    // The refresh comes before the DX11Texture1D cast, which throws
                    // InvalidCastException for any other resource type.
                    this.curve.Update(null, null);
                    this.Behaviour.Properties.Curve =(DX11Texture1D) this.curve.Resource;

                    return this.Behaviour.Properties.Enabled;
                }
                
                return false;
            };
        }

        void Sink_SubObjectConnected(object instance)
        {
            if (instance is IResourceObject)
            {
                this.curve = (IResourceObject)instance;
            }

        }

        /// <summary>
        /// Clears the field on any resource disconnect, not only for the stored resource.
        /// </summary>
        void Sink_SubObjectDisconnected(object instance)
        {
            if (instance is IResourceObject)
            {
                this.curve = null;
            }
        }
    }
}
