/*
 * Plane particle collider node: it creates a PlaneCollider, adds Y (default 0) and Restitution
 * (default 1) parameters, and its UpdateProperties callback copies them and the inherited Enabled
 * toggle into the collider's properties.
 */
using EvveTo.Particles;
using SeldaVik.API;

namespace SeldaVik.DX11.Nodes
{
    [SeldaVik.API.DX11.SceneGraphNode(Name = "PlaneCollider", Category = "Particles", SubCategory = "Colliders", SystemName = "flt.dx11.sg.particles.coll.plane")]
    public class PlaneColliderNode : SeldaVik.DX11.Nodes.AbstractParticleColliderNode<PlaneCollider>
    {
        private INodeParameter<float> y;
        private INodeParameter<float> restitution;

        protected override void InitializeCollider(FeralTic.DX11.RenderDevice device)
        {
            this.Collider = new PlaneCollider();
            Collider.Initialize(device, EffectManager.Instance);

            this.y = Container.CreateParameter<float>("Y", 0.0f);
            this.restitution = Container.CreateParameter<float>("Restitution", 1.0f);

            Collider.UpdateProperties = () =>
                {
                    var props = Collider.Properties;

                    props.Y = y.Value;
                    props.Restitution = restitution.Value;
                    
                    // Enabled is both stored in the properties and returned, so both always carry
                    // the same value.
                    props.Enabled = enabled.Value;

                    return enabled.Value;
                };
        }
    }
}
