/*
 * Particle collider driven by a signed distance volume. It creates an SdfDistCollider,
 * GenericHandlers for an ISdfResource and an optional transform, and Epsilon (default 0.001), Dist
 * offset and Restitution parameters; the UpdateProperties callback copies these and the volume
 * into the collider's properties each time it runs.
 */
using EvveTo.Particles;
using SeldaVik.API;
using SeldaVik.DX11.Interfaces;
using SeldaVik.DX11.SceneGraph;
using SharpDX;

namespace SeldaVik.DX11.Nodes
{
    [SeldaVik.API.DX11.SceneGraphNode(Name = "SdfDistCollider", Category = "Particles", SubCategory = "Colliders", SystemName = "flt.dx11.sg.particles.coll.sdfdist")]
    public class SdfDistanceColliderNode : SeldaVik.DX11.Nodes.AbstractParticleColliderNode<SdfDistCollider>
    {
        Core.DX11.GenericHandler<ISdfResource> sdf;

        private SeldaVik.API.INodeParameter<float> restitution;
        private SeldaVik.API.INodeParameter<float> distOffset;
        private SeldaVik.API.INodeParameter<float> epsilon;
        private Core.DX11.GenericHandler<ITransformObject> sdfTransform;

        protected override void InitializeCollider(FeralTic.DX11.RenderDevice device)
        {
            Collider = new SdfDistCollider();

            Collider.Initialize(device, EffectManager.Instance);

            this.sdf = new Core.DX11.GenericHandler<ISdfResource>(Container);
            this.sdfTransform = new Core.DX11.GenericHandler<ITransformObject>(Container);

            this.epsilon = Container.CreateParameter<float>("Epsilon", 0.001f);
            this.distOffset = Container.CreateParameter<float>("Dist offset", 0.0f);
            this.restitution = Container.CreateParameter<float>("Restitution", 1.0f);

            Collider.UpdateProperties = () =>
                {
                    var props = Collider.Properties;

                    Collider.Properties.Epsilon = epsilon.Value;
                    Collider.Properties.Restitution = restitution.Value;
                    Collider.Properties.DistanceOffset = distOffset.Value;
                    // With no transform connected, the identity matrix leaves the SDF
                    // untransformed.
                    Collider.Properties.SdfTransform = sdfTransform.HasInterface ? sdfTransform.Interface.Matrix : Matrix.Identity;

                    // With no SDF resource, both props.Enabled and the return value are false
                    // whatever the toggle says; with one, the resource is updated before
                    // DistanceVolume is read, and the toggle value is used for both.
                    if (sdf.HasInterface)
                    {
                        sdf.Interface.Update(null, null);

                        Collider.Properties.DistanceVolume = sdf.Interface.DistanceVolume;

                        props.Enabled = enabled.Value;

                        return enabled.Value;
                    }
                    else
                    {
                        props.Enabled = false;
                        return false;
                    }
                };
        }
    }
}
