/*
 * Supplies an AgeColorizer behaviour with a Curve taken from a connected 1D texture resource.
 * InitializeBehaviour creates and initializes the behaviour, accepts IResourceObject connections,
 * exposes the properties that pass EvveToAllowProperty and installs an update delegate. The
 * connection handlers keep at most one resource, the latest one connected, which the delegate
 * refreshes and casts each time it runs.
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
    [SceneGraphNode(Name = "AgeColor", Category = "Particles", SubCategory = "Behaviours", SystemName = "flt.dx11.sg.particles.fx.agecolor")]
    public class AgeColorNode : AbstractParticleBehaviourNode<AgeColorizer>
    {
        IResourceObject curve;
        protected override void InitializeBehaviour(RenderDevice device)
        {
            this.Behaviour = new AgeColorizer();
            this.Behaviour.Initialize(device, ShaderManager.Instance);
            this.Container.AddHandler<IResourceObject>(false);
            this.Container.Sink.SubObjectConnected += new SubObjectConnectionDelegate(Sink_SubObjectConnected);
            this.Container.Sink.SubObjectDisconnected += new SubObjectConnectionDelegate(Sink_SubObjectDisconnected);
            
            this.Container.RegisterProperties<AgeColorizer.AgeColorProperties>(this.Behaviour.Properties,
                (PropertyInfo pi) => pi.EvveToAllowProperty(),
                null);

            this.Behaviour.UpdateProperties = delegate()
            {
                // With no curve connected, the delegate returns false whatever Enabled says, and
                // Curve keeps its last value.
                if (this.curve != null)
                {
                    // Update runs first so Resource is current. The cast throws
                    // InvalidCastException unless the resource is a DX11Texture1D.
                    this.curve.Update(null, null);
                    this.Behaviour.Properties.Curve =(DX11Texture1D) this.curve.Resource;

                    return this.Behaviour.Properties.Enabled;
                }
                else
                {
                    return false;
                }
            };
        }

        void Sink_SubObjectConnected(object instance)
        {
            if (instance is IResourceObject)
            {
                this.curve = (IResourceObject)instance;
            }

        }

        void Sink_SubObjectDisconnected(object instance)
        {
            // Any disconnecting resource clears the curve, whichever one is stored.
            if (instance is IResourceObject)
            {
                this.curve = null;
            }
        }
    }
}
