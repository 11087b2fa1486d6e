/*
 * Scene-graph node that wraps a SkinnedGeometryStrandEmitter. It has generic handlers for animated
 * skinned geometry and an optional texture. The emitter's Props are registered as the node's
 * properties. Before each emit, the update callback refreshes the bone matrices and passes over
 * the geometry and the texture resource. Emission is allowed only while the properties are enabled
 * and geometry is connected.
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
    [SeldaVik.API.DX11.SceneGraphNode(Name="SkinnedStrandEmitter",SystemName="flt.dx11.sg.particles.emit.skinnedstrandemitter",  Category = "Particles", SubCategory = "Emitters")]
    public class SkinnedStrandGeometryEmitterNode : AbstractParticleEmitterNode<SkinnedGeometryStrandEmitter>
    {
        /// <summary>
        /// Input handlers. Geometry is required and the texture is optional.
        /// </summary>
        GenericHandler<IAnimatedSkinnedGeometry> geometry;
        GenericHandler<IResourceObject> texture;



        protected override void InitializeBehaviour(RenderDevice device)
        {
            this.Emitter = new SkinnedGeometryStrandEmitter();
            this.Emitter.Initialize(device, EffectManager.Instance);
    
            this.geometry = new GenericHandler<IAnimatedSkinnedGeometry>(this.Container);
            this.texture = new GenericHandler<IResourceObject>(this.Container);


            // The emitter's own Props object is registered, so the callback does not copy any
            // property values.
            this.Container.RegisterProperties<SkinnedGeometryStrandEmitter.Props>(this.Emitter.Properties); ;

            this.Emitter.UpdateProperties = () =>
            {
                var p = this.Emitter.Properties;

                if (this.geometry.HasInterface)
                {
                    // The bone matrices are refreshed before the geometry is handed over, so
                    // strands grow from the current pose.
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
                        // A missing texture resets the property to null rather than keeping an
                        // earlier one.
                        this.Emitter.Properties.Modeltexture = null;
                    }
                    

                }
                // Without geometry this returns false, and the emitter keeps its previous geometry
                // and texture.
                return this.Emitter.Properties.Enabled && this.geometry.HasInterface;
            };
        }

       
    }
}
