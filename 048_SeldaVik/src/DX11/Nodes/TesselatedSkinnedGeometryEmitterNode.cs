/*
 * Scene-graph node that drives a TesselatedSkinnedGeometryEmitter from an animated skinned
 * geometry, an optional texture and an optional transform. Its update callback refreshes the bone
 * matrix buffer with the container's render context before handing the geometry over. It then sets
 * the texture and the transform on the emitter's properties. Unlike the static geometry node, it
 * writes the transform even when no geometry is connected.
 */
using SharpDX;
using FeralTic.DX11.Resources;
using SeldaVik.API;
using SeldaVik.API.DX11;
using SeldaVik.Core.DX11;
using SeldaVik.Core.DX11.Interfaces;
using SeldaVik.DX11.Interfaces;
using FeralTic.DX11;
using SeldaVik.DX11.SceneGraph;

namespace SeldaVik.DX11.Nodes
{
    [SceneGraphNode(Name = "TessSkinnedEmitter", Category = "Particles", SubCategory = "Emitters", SystemName = "flt.dx11.sg.particles.emit.tessskinnedemitter")]
    public class TesselatedSkinnedGeometryEmitterNode : AbstractParticleEmitterNode<TesselatedSkinnedGeometryEmitter>
    {


        /// <summary>
        /// Of these three inputs, only geometry is required for emission.
        /// </summary>
        GenericHandler<IAnimatedSkinnedGeometry> geometry;
        GenericHandler<IResourceObject> texture;
        GenericHandler<ITransformObject> transform;

        protected override void InitializeBehaviour(RenderDevice device)
        {
            this.Emitter = new TesselatedSkinnedGeometryEmitter();
            this.Emitter.Initialize(device, EffectManager.Instance);

            this.geometry = new GenericHandler<IAnimatedSkinnedGeometry>(Container);
            this.texture = new GenericHandler<IResourceObject>(Container);
            this.transform = new GenericHandler<ITransformObject>(Container);

            this.Container.RegisterProperties(this.Emitter.Properties);

            this.Emitter.UpdateProperties = () =>
            {
                var props = Emitter.Properties;

                if (geometry.HasInterface)
                {
                    // Bone matrices are refreshed on each update before the geometry is assigned,
                    // so the emitter receives the pose for this render context.
                    geometry.Interface.UpdateBoneMatrixBuffer(Container.RenderContext);
                    this.Emitter.Geometry = geometry.Interface;

                    if (texture.HasInterface)
                    {
                        // The texture input is updated before its Resource is read.
                        texture.Interface.Update(null, null);
                       this.Emitter.Properties.Modeltexture = texture.Interface.Resource;
                    }
                    else
                    {
                        // A missing texture clears Modeltexture rather than keeping the previous
                        // resource.
                        this.Emitter.Properties.Modeltexture = null;
                    }
                   

                }
                // The transform is stored on the properties here, not on the emitter, and it falls
                // back to the identity matrix when no transform input is connected.
                this.Emitter.Properties.Transform = transform.HasInterface ? transform.Interface.Matrix : Matrix.Identity;

                // Emission is allowed only when the properties are enabled and a skinned geometry
                // is connected.
                return (Emitter.Properties.Enabled && geometry.HasInterface);
            };
        }
    }




}
