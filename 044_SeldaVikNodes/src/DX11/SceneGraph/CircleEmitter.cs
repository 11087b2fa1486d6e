/*
 * A 2D fluid emitter that draws a quad with the "misc.FluidPointEmitter" effect to inject a
 * circular impulse into the solver's fields. AssignContainer must run first: it registers the
 * Properties object as node inputs and builds the effect, quad and input layout that Emit uses.
 * The solver calls Emit with its temperature, density and velocity textures, which are bound as
 * shader inputs alongside the circle settings. Update always returns true, which lets the 2D
 * solver node go ahead with emitting.
 */
using SeldaVik.API.DX11;
using SeldaVik.Nodes.DX11;
using SeldaVik.API;
using SeldaVik.DX11;
using SeldaVik.DX11.SceneGraph;
using SeldaVik.DX11.Interfaces;
using SeldaVik.Core.DX11;
using SharpDX.Direct3D11;
using SharpDX;
using FeralTic.DX11.Resources;
using SeldaVik.Core.Graphics;
using FeralTic.DX11;
using SeldaVik.DX11.SceneGraph.Settings;

namespace SeldaVik.Nodes.DX11.SceneGraph
{
    [SceneGraphNode(Name = "CircleEmit", Category = "Fluid2d", SubCategory = "Emitter", SystemName = "flt.dx11.sg.res.circlefluidemit")]
    public class CircleEmitter : ISceneGraphNodeInstance, IFluid2dEmitter
    {
        class Properties
        {
            /// <summary>
            /// Defaults are a radius of 0.5, both impulses at 0.5, a velocity scale of (1,1) and a
            /// distance power of 1. Position stays at the zero vector.
            /// </summary>
            public Properties()
            {
                this.Radius = 0.5f;
                this.TempImpulse = 0.5f;
                this.DensImpulse = 0.5f;
                this.VelScale = Vector2.One;
                this.DistPow = 1.0f;
            }

            public Vector2 Position { get; set; }
            public float Radius { get; set; }
            public float TempImpulse { get; set; }
            public float DensImpulse { get; set; }
            public Vector2 VelScale { get; set; }
            public float DistPow { get; set; }
        }

        /// <summary>
        /// Registered with the container in AssignContainer, so its property values are what Emit
        /// reads on each call.
        /// </summary>
        Properties p = new Properties();

        EffectInstance effect;
        RenderDevice device;
        DX11Geometry quad;
        InputLayout layout;

        public bool Update(SeldaVik.DX11.Interfaces.IRenderObject parent, SeldaVik.DX11.SceneGraph.SceneGraphSettings settings)
        {
            return true;
        }

        public void Emit(FeralTic.DX11.RenderContext context, FeralTic.DX11.IDxTexture2D temperature, FeralTic.DX11.IDxTexture2D density, FeralTic.DX11.IDxTexture2D velocity)
        {

            // Only shader views of the three fields are bound here. Emit sets no render target and
            // draws into whatever targets the context already has bound.
            effect.SetBySemantic("DENSITYTEXTURE", density.ShaderView);
            effect.SetBySemantic("TEMPERATURETEXTURE", temperature.ShaderView);
            effect.SetBySemantic("VELOCITYTEXTURE", velocity.ShaderView);

            // Every value is set before ApplyPass so the pass is applied with this call's
            // settings.
            effect.SetByName("Position", this.p.Position);
            effect.SetByName("Radius", this.p.Radius);
            effect.SetByName("TemperatureImpulse", this.p.TempImpulse);
            effect.SetByName("DensityImpulse", this.p.DensImpulse);
            effect.SetByName("vscale", this.p.VelScale);
            effect.SetByName("dpow", this.p.DistPow);
            effect.ApplyPass(context, 0);
            // The quad is bound with the layout validated in AssignContainer, then drawn once per
            // Emit.
            quad.Bind(context, layout);
            quad.Draw(context);
        }

        public void AssignContainer(ISceneGraphNodeContainer container)
        {
            container.BindInterface<IFluid2dEmitter>(this);
            container.RegisterProperties(p);
            this.device = container.RenderDevice;
            this.effect = EffectManager.Instance.GetInstance(container.RenderDevice, "misc.FluidPointEmitter");
            this.quad = this.device.Primitives.Quad(new SeldaVik.Core.Graphics.Geometry.Quad() { Size = new Vector2(2.0f) });
            // Builds the layout that matches pass 0's input signature, which Emit reuses for every
            // draw instead of rebuilding it.
            this.quad.ValidateLayout(this.effect.GetPass(0).Description.Signature, out layout);
        }

        public void Dispose()
        {

        }
    }
}
