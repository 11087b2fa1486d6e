/*
 * Particle collider node for a plane given by a normal and a W term: it creates a
 * PlaneNormalCollider with Normal (default unit Y), W (default 0) and Restitution (default 1)
 * parameters, and its UpdateProperties callback copies them and the inherited Enabled toggle into
 * the collider's properties, returning that toggle.
 */
using EvveTo.Particles;
using SeldaVik.API;
using SharpDX;

namespace SeldaVik.DX11.Nodes
{
    [SeldaVik.API.DX11.SceneGraphNode(Name = "PNCollider", Category = "Particles", SubCategory = "Colliders", SystemName = "flt.dx11.sg.particles.coll.pn")]
    public class PlaneNormalColliderNode : SeldaVik.DX11.Nodes.AbstractParticleColliderNode<PlaneNormalCollider>
    {
        private INodeParameter<Vector3> normal;
        private INodeParameter<float> w;
        private INodeParameter<float> restitution;

        protected override void InitializeCollider(FeralTic.DX11.RenderDevice device)
        {
            this.Collider = new PlaneNormalCollider();
            Collider.Initialize(device, EffectManager.Instance);

            this.normal = Container.CreateParameter<Vector3>("Normal", Vector3.UnitY);
            this.w = Container.CreateParameter<float>("W", 0.0f);

            this.restitution = Container.CreateParameter<float>("Restitution", 1.0f);

            Collider.UpdateProperties = () =>
            {
                var props = Collider.Properties;


                // The normal is passed on as entered; nothing here normalizes it.
                props.Normal = normal.Value;
                props.W = w.Value;
                props.Restitution = restitution.Value;

                props.Enabled = enabled.Value;

                return enabled.Value;
            };
        }
    }
}
