/*
 * Drives a Field2d particle behaviour from a connected 2D texture, an optional transform and a
 * Strength parameter. InitializeBehaviour creates and initializes the behaviour, adds
 * IResourceObject and IRenderableControllerObject handlers, subscribes to sink connection events
 * and installs an update delegate. The connection handlers only record or clear objects, and the
 * delegate reads them each time it runs, so it yields false until a texture is connected.
 */
using SeldaVik.API;
using SeldaVik.API.DX11;
using SeldaVik.DX11.Nodes;
using SeldaVik.DX11.Resources;
using SharpDX;
using SharpDX.Direct3D11;
using SharpDX.DXGI;
using SeldaVik.DX11.SceneGraph;
using SeldaVik.DX11.Interfaces;
using EvveTo.Particles;
using FeralTic.DX11;

namespace SeldaVik.DX11.Nodes
{
    [SceneGraphNode(Name = "Field2d", Category = "Particles", SubCategory = "Behaviours", SystemName = "flt.dx11.sg.particles.fx.field2d")]
    public class Field2dNode : AbstractParticleBehaviourNode<Field2d>
    {
        /// <summary>
        /// Created once in InitializeBehaviour, with a default of (1, 1) from new Vector2(1.0f).
        /// </summary>
        INodeParameter<Vector2> strength;
        IResourceObject fieldtexture;
        ITransformObject fieldtransform;

        protected override void InitializeBehaviour(RenderDevice device)
        {
            this.Behaviour = new Field2d();
            this.Behaviour.Initialize(device, ShaderManager.Instance);
            this.Container.AddHandler<IResourceObject>(false);
            this.Container.AddHandler<IRenderableControllerObject>(false);
            // The handlers only store references; the update delegate reads them when it runs.
            this.Container.Sink.SubObjectConnected += new SubObjectConnectionDelegate(Sink_SubObjectConnected);
            this.Container.Sink.SubObjectDisconnected += new SubObjectConnectionDelegate(Sink_SubObjectDisconnected);
            this.strength = this.Container.CreateParameter<Vector2>("Strength", new Vector2(1.0f));

            this.Behaviour.UpdateProperties = delegate()
            {
                if (this.fieldtexture == null)
                {
                    return false;
                }
                else
                {
                    // The resource is refreshed before Resource is read. The explicit cast throws
                    // InvalidCastException if the resource is not an IDxTexture2D.
                    fieldtexture.Update(null, null);
                    this.Behaviour.Properties.FieldTexture = (IDxTexture2D)this.fieldtexture.Resource;
                    this.Behaviour.Properties.Strength = this.strength.Value;
                    // When no transform is connected, the identity matrix is used, so the field is
                    // applied untransformed.
                    this.Behaviour.Properties.FieldTransform = this.fieldtransform != null ? this.fieldtransform.Matrix : Matrix.Identity;
                    return this.Behaviour.Properties.Enabled;
                }

            };
        }




        void Sink_SubObjectConnected(object instance)
        {
            if (instance is ITransformObject)
            {
                this.fieldtransform = (ITransformObject)instance;
            }
            // This test is independent of the transform test, so one object implementing both
            // interfaces fills both fields. A later connection replaces the stored one.
            if (instance is IResourceObject)
            {
                this.fieldtexture = (IResourceObject)instance;
            }

        }

        /// <summary>
        /// Fields are cleared by interface type, so disconnecting any transform or resource nulls
        /// the matching field.
        /// </summary>
        void Sink_SubObjectDisconnected(object instance)
        {
            if (instance is ITransformObject)
            {
                this.fieldtransform = null;
            }
            if (instance is IResourceObject)
            {
                this.fieldtexture = null;
            }
        }
    }

}
