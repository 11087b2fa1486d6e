/*
 * Box-shaped particle collider node: it creates a BoxCollider, adds Inside and Restitution
 * parameters, and keeps a list of connected transform objects fed by the sink's connect and
 * disconnect events. The collider's UpdateProperties callback copies the parameters, the first
 * transform's matrix (identity when none is connected) and the inherited Enabled toggle into the
 * collider's properties.
 */
using EvveTo.Particles;
using SeldaVik.API;
using SeldaVik.DX11.Interfaces;
using System.Collections.Generic;

namespace SeldaVik.DX11.Nodes
{
    [SeldaVik.API.DX11.SceneGraphNode(Name = "BoxCollider", Category = "Particles", SubCategory = "Colliders", SystemName = "flt.dx11.sg.particles.coll.box")]
    public class BoxColliderNode : SeldaVik.DX11.Nodes.AbstractParticleColliderNode<BoxCollider>
    {
        private SeldaVik.API.INodeParameter<bool> inside;
        private SeldaVik.API.INodeParameter<float> restitution;

        protected override void InitializeCollider(FeralTic.DX11.RenderDevice device)
        {
            this.Collider = new BoxCollider();
            Collider.Initialize(device, EffectManager.Instance);
            this.inside = Container.CreateParameter<bool>("Inside", false);
            this.restitution = Container.CreateParameter<float>("Restitution", 1.0f);
            Container.AddHandler<IRenderableControllerObject>(true);

            Container.Sink.SubObjectConnected += Sink_SubObjectConnected;
            Container.Sink.SubObjectDisconnected += Sink_SubObjectDisconnected;

            // Returns the Enabled value, the same one written to props.Enabled.
            Collider.UpdateProperties = () =>
                {
                    var props = Collider.Properties;

                    Collider.Properties.Inside = inside.Value;

                    // Only the first connected transform is used; with two connected, the second
                    // takes effect only after the first is disconnected.
                    if (transforms.Count == 0)
                    {
                        props.Transform = SharpDX.Matrix.Identity;
                    }
                    else
                    {

                        props.Transform = transforms[0].Matrix;
                    }

                    props.Restitution = restitution.Value;

                    props.Enabled = enabled.Value;

                    return enabled.Value;
                };
        }

        void Sink_SubObjectDisconnected(object instance)
        {
            if (instance is ITransformObject)
            {
                transforms.Remove((ITransformObject)instance);
            }
        }

        void Sink_SubObjectConnected(object instance)
        {
            if (instance is ITransformObject)
            {
                transforms.Add((ITransformObject)instance);
            }
        }

        /// <summary>
        /// Initialized with the field, before InitializeCollider runs, so the handlers and the
        /// callback never see null; duplicates are kept, and each disconnect removes one entry.
        /// </summary>
        List<ITransformObject> transforms = new List<ITransformObject>();
    }
}
