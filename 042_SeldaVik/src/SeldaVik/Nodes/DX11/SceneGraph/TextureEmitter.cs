/*
 * Injects temperature, density and velocity into a 2D fluid from a connected texture by drawing a
 * quad through the emitter effect when a solver calls Emit. AssignContainer registers the node as
 * an IFluid2dEmitter, exposes the impulse settings and looks for an IResourceObject input. It also
 * loads the effect and builds a size-2 quad with a layout for pass 0. Emit does nothing while no
 * texture input is connected. Otherwise it updates that input, binds the three current fluid
 * textures, the settings and the input texture, and draws into whatever render targets the caller
 * has bound.
 */
using SeldaVik.DX11;
using SeldaVik.DX11.SceneGraph;
using SeldaVik.DX11.Interfaces;
using SeldaVik.API;
using SeldaVik.API.DX11;

using FeralTic.DX11;
using FeralTic.DX11.Resources;
using FeralTic.DX11.Geometry;

using SeldaVik.Core.DX11;

using SharpDX;
using SharpDX.Direct3D11;


namespace SeldaVik.Nodes.DX11.SceneGraph
{
    [SceneGraphNode(Name = "TextureEmit", Category="Fluid2d", SubCategory="Emitter", SystemName="flt.dx11.sg.res.texturefluidemit")]
    public class TextureEmitter : ISceneGraphNodeInstance, IFluid2dEmitter 
    {
        /// <summary>
        /// Tunable emission settings registered with the container. The defaults are 0.5 for both
        /// impulses and the threshold, a unit velocity scale and a lerp amount of 0.4.
        /// </summary>
        private class Properties
        {
            public Properties()
            {
                this.TempImpulse = 0.5f;
                this.DensImpulse = 0.5f;
                this.VelScale = Vector2.One;
                this.EmitThreshold = 0.5f;
                this.LerpAmount = 0.4f;
            }

            public float TempImpulse { get; set; }
            public float DensImpulse { get; set; }
            public Vector2 VelScale { get; set; }
            public float EmitThreshold { get; set; }
            public float LerpAmount { get; set; }
        } Properties p = new Properties();

        private EffectInstance effect;
        private RenderDevice device;

        private DX11IndexedGeometry quad;
        InputLayout layout;

        

        /// <summary>
        /// Source texture input. Emit reads its Resource on every call.
        /// </summary>
        private GenericHandler<IResourceObject> textureEmit;

        /// <summary>
        /// Always returns true; the work is done in Emit.
        /// </summary>
        public bool Update(IRenderObject parent, SceneGraphSettings settings)
        {
            return true;
        }

        public void Emit(RenderContext context, IDxTexture2D temperature, IDxTexture2D density, IDxTexture2D velocity)
        {
            if (!textureEmit.HasInterface) return;

            // The input is updated with null parent and settings, so the connected node's Update
            // must not depend on them.
            textureEmit.Interface.Update(null, null);

            this.effect.SetBySemantic("DENSITYTEXTURE", density.ShaderView);
            this.effect.SetBySemantic("TEMPERATURETEXTURE", temperature.ShaderView);
            this.effect.SetBySemantic("VELOCITYTEXTURE", velocity.ShaderView);

            this.effect.SetByName("TemperatureImpulse", p.TempImpulse);
            this.effect.SetByName("DensityImpulse", p.DensImpulse);
            this.effect.SetByName("VelocityImpulse", p.VelScale);
            this.effect.SetByName("lerpAmount", p.LerpAmount);
            this.effect.SetByName("EmitThreshold", p.EmitThreshold);
            // Fetched after the input's Update, so the bound texture reflects this call's update.
            this.effect.SetBySemantic("EMITTEXTURE", textureEmit.Interface.Resource.ShaderView);

            // The pass is applied before the quad is bound and drawn. No render target is set
            // here, so output goes to the caller's targets.
            this.effect.ApplyPass(context, 0);
            this.quad.Bind(context, layout);
            this.quad.Draw(context);
        }

        public void AssignContainer(ISceneGraphNodeContainer container)
        {
            container.BindInterface<IFluid2dEmitter>(this);
            container.RegisterProperties<Properties>(this.p);
            this.textureEmit = new GenericHandler<IResourceObject>(container);

            this.device = container.RenderDevice;
            this.effect = SeldaVik.DX11.ShaderManager.Instance.GetShaderInstance(container.RenderDevice, "misc.FluidTextureEmitter");

            this.quad = device.Primitives.QuadNormals(new SeldaVik.Core.Graphics.Geometry.Quad() { Size = new SharpDX.Vector2(2.0f) });

            // Creates layout from the input signature of pass 0, the pass Emit applies.
            this.quad.ValidateLayout(this.effect.GetPass(0).Description.Signature, ref layout);
        }

        public void Dispose()
        {
        }
    }
}
