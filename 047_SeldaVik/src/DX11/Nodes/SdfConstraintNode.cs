/*
 * Particle behaviour that constrains particles with a signed distance volume. GenericHandlers
 * track a connected ISdfResource and an optional transform, and the UpdateProperties callback
 * copies the transform matrix (identity when absent) and the refreshed distance volume into the
 * registered properties.
 */
using EvveTo.Particles;
using SeldaVik.API;
using SeldaVik.API.DX11;
using SeldaVik.DX11.Interfaces;
using SeldaVik.DX11.SceneGraph;
using SharpDX;

namespace SeldaVik.DX11.Nodes
{
    [SeldaVik.API.DX11.SceneGraphNode(Name = "SdfConstraint", Category = "Particles", SubCategory = "Behaviours", SystemName = "flt.dx11.sg.particles.coll.sdfconstraint")]
    public class SdfConstraintNode : AbstractParticleBehaviourNode<SdfConstraint>
    {
        private Core.DX11.GenericHandler<ISdfResource> sdf;
        private Core.DX11.GenericHandler<ITransformObject> sdfTransform;

        protected override void InitializeBehaviour(FeralTic.DX11.RenderDevice device)
        {
            Behaviour = new SdfConstraint();
            Behaviour.Initialize(device, EffectManager.Instance);


            Container.RegisterProperties<SdfConstraint.Props>(Behaviour.Properties, null, null);
            sdf = new Core.DX11.GenericHandler<ISdfResource>(Container);
            sdfTransform = new Core.DX11.GenericHandler<ITransformObject>(Container);

            // Without an SDF resource it returns false whatever the Enabled property says; with
            // one, the resource is updated before its volume is read, and the Enabled property is
            // returned.
            Behaviour.UpdateProperties = () =>
            {
                Behaviour.Properties.SdfTransform = sdfTransform.HasInterface ? sdfTransform.Interface.Matrix : Matrix.Identity;

                if (sdf.HasInterface)
                {
                    sdf.Interface.Update(null, null);

                    Behaviour.Properties.DistanceVolume = sdf.Interface.DistanceVolume;

                    return Behaviour.Properties.Enabled;

                }
                else
                {
                    return false;
                }
            };
        }
    }
}
