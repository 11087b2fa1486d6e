/*
 * Scene graph node that injects temperature, density and velocity into a 2D fluid from a texture
 * supplied by a connected resource node. AssignContainer registers it as an IFluid2dEmitter and
 * exposes its Properties. It also creates the handler for the source texture, loads the effect,
 * and builds a quad whose input layout matches the effect's first pass. Emit returns early when no
 * source is attached. Otherwise it binds the three current fluid textures and the source texture
 * as inputs, sets the impulse and blend values, and draws the quad into whatever render targets
 * the caller has bound.
 */
using FeralTic.DX11;
using FeralTic.DX11.Resources;
using SeldaVik.API.DX11;
using SeldaVik.Core.DX11;
using SeldaVik.Core.Graphics.Geometry;
using SeldaVik.DX11.Interfaces;
using SharpDX;
using SharpDX.Direct3D11;
using SeldaVik.DX11.SceneGraph;

namespace SeldaVik.Nodes.DX11.SceneGraph
{
    [SceneGraphNode(Name = "TextureEmit", Category = "Fluid2d", SubCategory = "Emitter", SystemName = "flt.dx11.sg.res.texturefluidemit")]
    public class TextureEmitter : ISceneGraphNodeInstance, IFluid2dEmitter
    {
        EffectInstance effect;
        RenderDevice device;
        DX11Geometry quad;
        InputLayout layout;

        Properties p = new Properties();
        /// <summary>
        /// Tracks the node providing the emission texture. HasInterface is false until one is
        /// connected.
        /// </summary>
        GenericHandler<IResourceObject> textureEmit;

        /// <summary>
        /// The defaults are half-strength temperature and density impulses, unit velocity scale, an
        /// emit threshold of 0.5 and a lerp amount of 0.4.
        /// </summary>
        private class Properties
        {
            public Properties()
            {
                TempImpulse = 0.5f;
                DensImpulse = 0.5f;
                VelScale = Vector2.One;
                EmitThreshold = 0.5f;
                LerpAmount = 0.4f;
            }

            public float TempImpulse { get; set; }
            public float DensImpulse { get; set; }
            public Vector2 VelScale { get; set; }
            public float EmitThreshold { get; set; }
            public float LerpAmount { get; set; }
        }

        public bool Update(IRenderObject parent, SceneGraphSettings settings)
        {
            return true;
        }

        public void Emit(RenderContext context, IDxTexture2D temperature, IDxTexture2D density, IDxTexture2D velocity)
        {
            if (!textureEmit.HasInterface) return;
            // The source node gets its Update call with null arguments before its Resource is read
            // below.
            textureEmit.Interface.Update(null, null);

            effect.SetBySemantic("DENSITYTEXTURE", density.ShaderView);
            effect.SetBySemantic("TEMPERATURETEXTURE", temperature.ShaderView);
            effect.SetBySemantic("VELOCITYTEXTURE", velocity.ShaderView);

            //Set Core Props
            effect.SetByName("TemperatureImpulse", p.TempImpulse);
            // These values are looked up by variable name rather than semantic, so each string
            // must match the effect's variable name exactly.
            effect.SetByName("DensityImpulse", p.DensImpulse);
            effect.SetByName("VelocityImpulse", p.VelScale);
            effect.SetByName("lerpAmount", p.LerpAmount);
            effect.SetByName("EmitThreshold", p.EmitThreshold);
            effect.SetBySemantic("EMITTEXTURE", textureEmit.Interface.Resource.ShaderView);

            effect.ApplyPass(context, 0);

            // Emit sets no render target itself, so output lands in the targets bound before the
            // call.
            quad.Bind(context, layout);
            quad.Draw(context);
        }

        public void AssignContainer(ISceneGraphNodeContainer container)
        {

            container.BindInterface<IFluid2dEmitter>(this);
            container.RegisterProperties(p);
            textureEmit = new GenericHandler<IResourceObject>(container);

            device = container.RenderDevice;
            effect = EffectManager.Instance.GetInstance(container.RenderDevice, "misc.FluidTextureEmitter");

            // A size of 2 spans -1 to 1 on each axis, which is the full clip-space range.
            quad = device.Primitives.Quad(new Quad() { Size = new Vector2(2) });
            // The layout is built against pass 0's input signature and is filled in through the
            // ref argument. It pairs with the pass 0 that Emit applies.
            quad.ValidateLayout(effect.GetPass(0).Description.Signature, ref layout);
        }

        public void Dispose()
        {
        }
    }
}
