/*
 * The node class ForceAgeCurve, registered under the name AgeForceCurve, wraps the AgeForceCurve
 * behaviour and feeds it a curve resource from a connected sub-object. The sink handlers store or
 * clear that resource. The UpdateProperties delegate refreshes it and copies it into Curve as a
 * DX11Texture1D.
 */
using EvveTo.Particles;
using FeralTic.DX11.Resources;
using FeralTic.DX11;
using SeldaVik.API;
using SeldaVik.API.DX11;
using SeldaVik.Core.DX11;
using SeldaVik.DX11;
using SeldaVik.DX11.Interfaces;
using SeldaVik.DX11.Nodes;
using SeldaVik.DX11.SceneGraph;

namespace SeldaVik.Nodes.DX11.SceneGraph.Particles.Behaviours
{
    [SceneGraphNode(Name = "AgeForceCurve", Category = "Particles", SubCategory = "Behaviours", SystemName = "flt.dx11.sg.particles.fx.ageforcecurve")]
    public class ForceAgeCurve : AbstractParticleBehaviourNode<AgeForceCurve>
    {
        IResourceObject curve;
        protected override void InitializeBehaviour(RenderDevice device)
        {
            Behaviour = new AgeForceCurve();
            Behaviour.Initialize(device, SeldaVik.DX11.EffectManager.Instance);
            // Accepts IResourceObject sub-objects and reports them to the handlers below.
            Container.AddHandler<IResourceObject>(false);
            Container.Sink.SubObjectConnected += Sink_SubObjectConnected;
            Container.Sink.SubObjectDisconnected += Sink_SubObjectDisconnected;
            Container.RegisterProperties(Behaviour.Properties);
            Behaviour.UpdateProperties = () =>
            {
                // Without a curve the delegate returns false even if Enabled is true. With one,
                // Update runs first, and a resource that is not a DX11Texture1D gives a null
                // Curve.
                if (curve != null)
                {
                    curve.Update(null, null);
                    Behaviour.Properties.Curve = curve.Resource as DX11Texture1D;
                    return Behaviour.Properties.Enabled;
                }
                else
                    return false;
            };
        }

        void Sink_SubObjectConnected(object instance)
        {
            if (instance is IResourceObject)
            {
                curve = instance as IResourceObject;
            }
        }

        /// <summary>
        /// Any IResourceObject disconnect clears the curve, not only the stored one.
        /// </summary>
        void Sink_SubObjectDisconnected(object instance)
        {
            if (instance is IResourceObject)
            {
                curve = null;
            }

        }
    }
}
