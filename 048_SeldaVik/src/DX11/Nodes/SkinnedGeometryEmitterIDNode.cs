/*
 * Scene-graph node that wraps a SkinnedGeometryEmitterID. It has generic handlers for an animated
 * skinned geometry input and an optional texture input. The emitter's Props are registered as the
 * node's properties. Before each emit, the update callback refreshes the bone matrices and then
 * passes over the geometry and the texture resource. Emission is allowed only while the properties
 * are enabled and geometry is connected.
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
    [SeldaVik.API.DX11.SceneGraphNode(Name = "SkinnedEmitterID", SystemName = "flt.dx11.sg.particles.emit.skinnedemitterid", Category = "Particles", SubCategory = "Emitters")]
    public class SkinnedGeometryEmitterIDNode : AbstractParticleEmitterNode<SkinnedGeometryEmitterID>
    {
        /// <summary>
        /// Input handlers. HasInterface tells whether something is connected.
        /// </summary>
        GenericHandler<IAnimatedSkinnedGeometry> geometry;
        GenericHandler<IResourceObject> texture;


        protected override void InitializeBehaviour(RenderDevice device)
        {
            this.Emitter = new SkinnedGeometryEmitterID();
            this.Emitter.Initialize(device, EffectManager.Instance);

            this.geometry = new GenericHandler<IAnimatedSkinnedGeometry>(this.Container);
            this.texture = new GenericHandler<IResourceObject>(this.Container);


            // Registers the emitter's own Props object, so edits reach the emitter without any
            // copying in the callback.
            this.Container.RegisterProperties<SkinnedGeometryEmitterID.Props>(this.Emitter.Properties); ;

            this.Emitter.UpdateProperties = () =>
            {
                var p = this.Emitter.Properties;

                if (this.geometry.HasInterface)
                {
                    // The bone matrices are updated before the geometry is handed over, so this
                    // emit draws the current pose.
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
                        // Clears the texture when none is connected, so a texture from an earlier
                        // connection is not used.
                        this.Emitter.Properties.Modeltexture = null;
                    }
                    

                }
                // Without geometry this is false, and neither the geometry nor the texture is
                // touched, so the emitter keeps their last values.
                return this.Emitter.Properties.Enabled && this.geometry.HasInterface;
            };
        }
    }
}
