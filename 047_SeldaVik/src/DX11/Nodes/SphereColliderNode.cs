/*
 * SphereCollider node that builds a SphereCollider and four node parameters. Its UpdateProperties
 * delegate copies their current values into the collider's properties on every call.
 */
using System;
using SeldaVik.API;
using SeldaVik.API.DX11;
using SharpDX;
using SeldaVik.Runtime.Attributes;
using FeralTic.DX11;

namespace SeldaVik.DX11.Nodes
{
    [SceneGraphNode(Name = "SphereCollider", Category = "Particles", SubCategory = "Colliders", SystemName = "flt.dx11.sg.particles.coll.sphere")]
    public class SphereColliderNode : AbstractParticleColliderNode<EvveTo.Particles.SphereCollider>
    {
        private INodeParameter<Vector3> pos;
        private INodeParameter<float> rad;
        private INodeParameter<float> restitution;
        private INodeParameter<bool> inside;

        protected override void InitializeCollider(RenderDevice device)
        {
            this.Collider = new EvveTo.Particles.SphereCollider();
            this.Collider.Initialize(device, EffectManager.Instance);
            pos = Container.CreateParameter<Vector3>("Position", Vector3.Zero);
            // Defaults are position at the origin, radius 0.1, restitution 1.0 and Inside false.
            rad = Container.CreateParameter<float>("Radius", 0.1f);
            restitution = Container.CreateParameter<float>("Restitution", 1.0f);
            inside = Container.CreateParameter<bool>("Inside", false);
            this.Collider.UpdateProperties = new Func<bool>(() =>
                {
                    var p = this.Collider.Properties;
                    p.Center = pos.Value;
                    p.Radius = rad.Value;
                    p.Restitution = restitution.Value;
                    p.Inside = inside.Value;
                    // Enabled comes from the enabled parameter, and that same value is returned.
                    p.Enabled = enabled.Value;
                    return enabled.Value;
                });
        }

       /// <summary>
       /// Reads and writes the Position parameter itself, so viewport translation and the
       /// delegate's copy to Center stay in step.
       /// </summary>
       [ViewportTool( Runtime.ViewportToolType.Translate)]
        public Vector3 Position { get { return this.pos.Value; } set { this.pos.Value = value; } }

        /// <summary>
        /// Built from the current parameter values rather than the collider properties, so the
        /// sphere updates before the next UpdateProperties call.
        /// </summary>
        [ViewportDisplay( )]
        public BoundingSphere SphereView { get { return new BoundingSphere(this.pos.Value, this.rad.Value); } }
    }
}
