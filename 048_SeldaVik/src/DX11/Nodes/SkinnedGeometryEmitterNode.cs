/*
 * Scene-graph node that wraps a SkinnedGeometryEmitter. It has generic handlers for animated
 * skinned geometry, an optional texture and an optional transform. The emitter's Props are
 * registered as the node's properties. Before each emit, the update callback refreshes the bone
 * matrices and passes over the geometry, the texture resource and the transform matrix. Emission
 * is allowed only while the properties are enabled and geometry is connected.
 */
using SDX=SharpDX;

using FeralTic.DX11;
using SeldaVik.Core.DX11.Geometry;

using SeldaVik.Core.DX11.Interfaces;


using SeldaVik.API;
using SeldaVik.API.DX11;
using SeldaVik.DX11.Nodes;
using SeldaVik.DX11.SceneGraph;
using SeldaVik.DX11.Interfaces;
using SeldaVik.Runtime;
using SeldaVik.DX11;

using SeldaVik.Core.DX11;

namespace SeldaVik.DX11.Nodes
{
    [SeldaVik.API.DX11.SceneGraphNode(Name = "SkinnedEmitter", SystemName = "flt.dx11.sg.particles.emit.skinnedemitter", Category = "Particles", SubCategory = "Emitters")]
    public class SkinnedGeometryEmitterNode : AbstractParticleEmitterNode<SkinnedGeometryEmitter>
    {
        /// <summary>
        /// Input handlers. Only geometry is required, while texture and transform are optional.
        /// </summary>
        GenericHandler<IAnimatedSkinnedGeometry> geometry;
        GenericHandler<IResourceObject> texture;
        GenericHandler<ITransformObject> transform;


        protected override void InitializeBehaviour(RenderDevice device)
        {
            this.Emitter = new SkinnedGeometryEmitter();
            this.Emitter.Initialize(device, EffectManager.Instance);

            this.geometry = new GenericHandler<IAnimatedSkinnedGeometry>(this.Container);
            this.texture = new GenericHandler<IResourceObject>(this.Container);
            this.transform = new GenericHandler<ITransformObject>(this.Container);


     
            // The emitter's own Props object is registered, so property edits reach it directly.
            this.Container.RegisterProperties<SkinnedGeometryEmitter.Props>(this.Emitter.Properties); ;

            this.Emitter.UpdateProperties = () =>
            {
                var p = this.Emitter.Properties;

                if (this.geometry.HasInterface)
                {
                    // Bone matrices are refreshed before the geometry is passed on, so the emitter
                    // draws the current pose.
                    this.geometry.Interface.UpdateBoneMatrixBuffer(this.Container.RenderContext);
                    this.Emitter.Geometry = this.geometry.Interface;
                    if(this.texture.HasInterface)
                    {
                        // The texture object is updated before its Resource is read.
                        this.texture.Interface.Update(null, null);
                        this.Emitter.Properties.Modeltexture = this.texture.Interface.Resource;
                    }
                    else
                    {
                        // A missing texture is reset to null rather than kept from an earlier
                        // connection.
                        this.Emitter.Properties.Modeltexture = null;
                    }

                    // With no transform connected, the identity matrix is used. This is only
                    // applied while geometry is connected.
                    this.Emitter.Properties.Transform = this.transform.HasInterface ? this.transform.Interface.Matrix : SharpDX.Matrix.Identity;
                    

                }
                // This is false while no geometry is connected, and in that case the texture and
                // transform are left as they were.
                return this.Emitter.Properties.Enabled && this.geometry.HasInterface;
            };
        }

       
    }
}
