/*
 * A fluid emitter node that stamps a circular impulse into the 2D fluid solver's textures.
 * AssignContainer registers the editable Properties, fetches the misc.FluidPointEmitter shader and
 * builds a quad with an input layout that matches the shader's first pass. FluidSolver2dNode hands
 * Emit to the solver as its EmitDelegate. Emit binds the density, temperature and velocity
 * textures and the current property values, then draws the quad with pass 0.
 */
using System;

using SharpDX;
using SharpDX.Direct3D;
using SharpDX.Direct3D11;
using SharpDX.DXGI;
using SharpDX.D3DCompiler;
using Buffer = SharpDX.Direct3D11.Buffer;

using SeldaVik.API;
using SeldaVik.API.DX11;
using SeldaVik.Core.DX11.Resources;

using FeralTic.DX11;
using FeralTic.DX11.Geometry;
using FeralTic.DX11.Resources;

using SeldaVik.DX11;
using SeldaVik.DX11.Interfaces;
using SeldaVik.DX11.SceneGraph;

namespace SeldaVik.Nodes.DX11.SceneGraph
{
    [SceneGraphNode(Name = "CircleEmit", Category = "Fluid2d", SubCategory = "Emitter", SystemName = "flt.dx11.sg.res.circlefluidemit")]
    public class CircleEmitter : ISceneGraphNodeInstance, IFluid2dEmitter
    {

        /// <summary>
        /// Registered with the container in AssignContainer so its values can be edited. The
        /// constructor sets the defaults: radius 0.5, both impulses 0.5, velocity scale (1,1),
        /// distance power 1 and position zero.
        /// </summary>
        class Properties
        {
            public Properties()
            {
                Radius = 0.5f;
                TempImpulse = 0.5f;
                DensImpulse = 0.5f;
                VelScale = Vector2.One;
                DistPow = 1.0f;
            }

            public Vector2 Position { get; set; }
            public float Radius { get; set; }
            public float TempImpulse { get; set; }
            public float DensImpulse { get; set; }
            public Vector2 VelScale { get; set; }
            public float DistPow { get; set; }
            
        }

        Properties p = new Properties();

        EffectInstance effect;
        RenderDevice device;


        DX11IndexedGeometry quad;
        InputLayout layout;



        /// <summary>
        /// Always returns true, which lets FluidSolver2dNode go on to solve with this emitter.
        /// </summary>
        public bool Update(IRenderObject parent, SeldaVik.DX11.SceneGraph.SceneGraphSettings settings)
        {
            return true;
        }

        public void Emit(RenderContext context, IDxTexture2D temperature, IDxTexture2D density, IDxTexture2D velocity)
        {
            // Needs AssignContainer to have run first, since effect, quad and layout are all
            // created there.
            effect.SetBySemantic("DENSITYTEXTURE", density.ShaderView);
            effect.SetBySemantic("TEMPERATURETEXTURE", temperature.ShaderView);
            effect.SetBySemantic("VELOCITYTEXTURE", velocity.ShaderView);

            effect.SetByName("Position", p.Position);
            effect.SetByName("Radius", p.Radius);
            effect.SetByName("TemperatureImpulse", p.TempImpulse);
            effect.SetByName("DensityImpulse", p.DensImpulse);
            effect.SetByName("vscale", p.VelScale);
            effect.SetByName("dpow", p.DistPow);
            
            effect.ApplyPass(context,0);
            quad.Bind(context, layout);
            quad.Draw(context);
        }

        public void AssignContainer(ISceneGraphNodeContainer container)
        {
            container.BindInterface<IFluid2dEmitter>(this);
            container.RegisterProperties<Properties>(p);

            this.device = container.RenderDevice;
            effect = ShaderManager.Instance.GetShaderInstance(container.RenderDevice, "misc.FluidPointEmitter", null);
            
            
            quad = device.Primitives.QuadNormals(new SeldaVik.Core.Graphics.Geometry.Quad() { Size = new Vector2(2.0f) });
            // Fills layout from pass 0's input signature so the quad's vertices can be bound to
            // that pass in Emit.
            quad.ValidateLayout(effect.GetPass(0).Description.Signature, ref layout);

        }

        public void Dispose()
        {

        }
    }
}
