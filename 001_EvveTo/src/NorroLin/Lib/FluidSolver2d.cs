/*
 * Runs a two-dimensional grid fluid step on the GPU by drawing full-screen triangles with one
 * effect. Each pass reads the current copy of a field and renders into its partner texture.
 * Velocity, temperature, density and pressure each live in a pair of render targets, and after
 * every pass the pair is swapped so the field ending in 1 holds the latest values. SetSize must
 * run before Apply so the targets exist. Apply advects the fields, optionally adds buoyancy, hands
 * the fields to EmitDelegate for injection, then computes divergence, relaxes pressure with Jacobi
 * passes and subtracts its gradient from velocity.
 */
using System;

using FeralTic.DX11;
using FeralTic.DX11.Resources;
using SharpDX.Direct3D11;
using SharpDX;
using SharpDX.Direct3D;
using SharpDX.DXGI;
using EvveTo;

namespace NorroLin.Lib
{
    public class FluidSolver2d : IDisposable
    {
        RenderDevice device;
        EffectInstance m_shader;
        IDxGeometry fulltri;

        /// <summary>
        /// Each value is sent as DISSIPATION only while its own field is advected, so the three
        /// fields can fade at different rates.
        /// </summary>
        public float TemperatureDissipation = 0.99f;
        public float VelocityDissipation = 0.99f;
        public float DensityDissipation = 0.9999f;

        /// <summary>
        /// Fixed grid spacing from which Apply derives three constants: with 1.25, GRADIENTSCALE is
        /// 0.9 times GradientScale, ALPHA is -1.5625 and INVCELLSIZE is 0.4.
        /// </summary>
        private float cellsize = 1.25f;

        /// <summary>
        /// Current velocity. Its partner velocity2 is only ever a write target and becomes current
        /// after a swap, so a reference held across Apply may end up pointing at the other texture.
        /// </summary>
        public DX11RenderTarget2D velocity1;
        DX11RenderTarget2D velocity2;

        public DX11RenderTarget2D temperature1;
        DX11RenderTarget2D temperature2;

        public DX11RenderTarget2D density1;
        DX11RenderTarget2D density2;

        public DX11RenderTarget2D pressure1;
        DX11RenderTarget2D pressure2;

        /// <summary>
        /// A single target with no partner, because it is fully rewritten each Apply before the
        /// pressure solve reads it.
        /// </summary>
        DX11RenderTarget2D divergence;

        /// <summary>
        /// Called once per Apply with the current temperature, density and velocity as inputs.
        /// Meanwhile temperature2 and density2, plus velocity2 when ImpulseVelocity is set, are
        /// bound as render targets, and whatever it draws there becomes the next current field. If
        /// it is null, Apply returns without advancing the simulation.
        /// </summary>
        public System.Action<RenderContext, IDxTexture2D, IDxTexture2D, IDxTexture2D> EmitDelegate;

        /// <summary>
        /// Loads the Fluid2d effect and keeps the device's full-screen triangle, which every pass
        /// draws. No textures exist until SetSize runs.
        /// </summary>
        public FluidSolver2d(RenderDevice device, IEffectManager shaderManager)
        {
            this.device = device;
            ShaderElement E = new ShaderElement("misc.fluids", "Fluid2d");
            m_shader = shaderManager.GetInstance(device, E);

            this.fulltri = device.Primitives.FullScreenTriangle;
        }

        /// <summary>
        /// Recreates all nine targets when the size changes or reset is true, which discards the
        /// simulated state. A call with the same size and reset false keeps the fields. Velocity
        /// uses two 16-bit float channels and the scalar fields use one.
        /// </summary>
        public void SetSize(int dimx, int dimy, bool reset)
        {
            if ((this.DimX != dimx || this.DimY != dimy) || reset)
            {
                this.DisposeTextures();
                velocity1 = new DX11RenderTarget2D(device, dimx, dimy, new SampleDescription(1, 0), Format.R16G16_Float);
                velocity2 = new DX11RenderTarget2D(device, dimx, dimy, new SampleDescription(1, 0), Format.R16G16_Float);

                temperature1 = new DX11RenderTarget2D(device, dimx, dimy, new SampleDescription(1, 0), Format.R16_Float);
                temperature2 = new DX11RenderTarget2D(device, dimx, dimy, new SampleDescription(1, 0), Format.R16_Float);

                density1 = new DX11RenderTarget2D(device, dimx, dimy, new SampleDescription(1, 0), Format.R16_Float);
                density2 = new DX11RenderTarget2D(device, dimx, dimy, new SampleDescription(1, 0), Format.R16_Float);

                pressure1 = new DX11RenderTarget2D(device, dimx, dimy, new SampleDescription(1, 0), Format.R16_Float);
                pressure2 = new DX11RenderTarget2D(device, dimx, dimy, new SampleDescription(1, 0), Format.R16_Float);

                divergence = new DX11RenderTarget2D(device, dimx, dimy, new SampleDescription(1, 0), Format.R16G16B16A16_Float);

                this.DimX = dimx;
                this.DimY = dimy;
            }
        }

        /// <summary>
        /// Swaps exchange references and copy no texel data, so calling one right after a pass
        /// makes the freshly written target current.
        /// </summary>
        private void SwapVelocity() { DX11RenderTarget2D temp = velocity1; velocity1 = velocity2; velocity2 = temp; }
        private void SwapTemperature() { DX11RenderTarget2D temp = temperature1; temperature1 = temperature2; temperature2 = temp; }
        private void SwapDensity() { DX11RenderTarget2D temp = density1; density1 = density2; density2 = temp; }
        private void SwapPressure() { DX11RenderTarget2D temp = pressure1; pressure1 = pressure2; pressure2 = temp; }

        public int DimX { get; protected set; }
        public int DimY { get; protected set; }
        /// <summary>
        /// "Blob-thingyness"
        /// </summary>
        public float GradientScale { get; set; }
        /// <summary>
        /// Use temperature as velocity offset
        /// </summary>
        public bool Buyoancy { get; set; }
        /// <summary>
        /// Apply density as velocity offset
        /// </summary>
        public bool ImpulseVelocity { get; set; }
        public float TimeStep { get; set; }
        public float Sigma { get; set; }
        public float Kappa { get; set; }
        public float AmbientTemperature { get; set; }
        /// <summary>
        /// Reduce turbulence
        /// </summary>
        public float InverseBeta { get; set; }
        /// <summary>
        /// Jacobi iterations
        /// </summary>
        public int Iterations { get; set; }

        /// <summary>
        /// Requires SetSize to have run, because until then the targets are null and DimX and DimY
        /// are zero. Constants shared by the passes are set once, before any technique is selected.
        /// </summary>
        public void Apply(RenderContext context)
        {
            // Check if something is connected

            if (this.EmitDelegate == null) return;

            context.CleanUpPS();

            m_shader.SetBySemantic("TIMESTEP", this.TimeStep);
            m_shader.SetBySemantic("SIGMA", this.Sigma);
            m_shader.SetBySemantic("KAPPA", this.Kappa);
            m_shader.SetBySemantic("AMBIENT", this.AmbientTemperature);
            m_shader.SetBySemantic("GRADIENTSCALE", (1.125f / cellsize) * this.GradientScale);
            m_shader.SetBySemantic("ALPHA", -cellsize * cellsize);
            m_shader.SetBySemantic("INVBETA", this.InverseBeta);
            m_shader.SetBySemantic("INVCELLSIZE", 0.5f / cellsize);
            // For example, a 256 by 128 grid gives (0.00390625, 0.0078125).
            m_shader.SetBySemantic("INVTEXTURESIZE", new Vector2((1.0f / DimX), (1.0f / DimY)));

            device.Primitives.ApplyFullTriVS(context);

            // Advect Velocity
            m_shader.SelectTechnique("Advect");
            // Velocity advects itself, so the same texture is bound both as the velocity and as
            // the source.
            context.RenderTargetStack.Push(velocity2);
            m_shader.SetBySemantic("DISSIPATION", this.VelocityDissipation);
            m_shader.SetBySemantic("VELOCITYTEXTURE", velocity1.ShaderView);
            m_shader.SetBySemantic("SOURCETEXTURE", velocity1.ShaderView);
            m_shader.ApplyPass(context, 0);
            fulltri.Draw(context);
            context.RenderTargetStack.Pop();
            SwapVelocity();

            // Advect Temperature
            context.RenderTargetStack.Push(temperature2);
            m_shader.SetBySemantic("DISSIPATION", this.TemperatureDissipation);
            // After the swap above, velocity1 is the already advected velocity, so temperature and
            // density move with the new field.
            m_shader.SetBySemantic("VELOCITYTEXTURE", velocity1.ShaderView);
            m_shader.SetBySemantic("SOURCETEXTURE", temperature1.ShaderView);
            m_shader.ApplyPass(context, 0);
            fulltri.Draw(context);
            context.RenderTargetStack.Pop();
            SwapTemperature();

            // Advect density
            context.RenderTargetStack.Push(density2);
            m_shader.SetBySemantic("DISSIPATION", this.DensityDissipation);
            m_shader.SetBySemantic("VELOCITYTEXTURE", velocity1.ShaderView);
            m_shader.SetBySemantic("SOURCETEXTURE", density1.ShaderView);
            m_shader.ApplyPass(context, 0);
            fulltri.Draw(context);
            context.RenderTargetStack.Pop();
            SwapDensity();

            // Apply buoyancy
            if (this.Buyoancy)
            {
                // Writes a new velocity from the current velocity, density and temperature, then
                // swaps so later steps see the result.
                m_shader.SelectTechnique("Buoyancy");
                context.RenderTargetStack.Push(velocity2);
                m_shader.SetBySemantic("VELOCITYTEXTURE", velocity1.ShaderView);
                m_shader.SetBySemantic("DENSITYTEXTURE", density1.ShaderView);
                m_shader.SetBySemantic("TEMPERATURETEXTURE", temperature1.ShaderView);
                m_shader.ApplyPass(context, 0);
                fulltri.Draw(context);
                context.RenderTargetStack.Pop();
                SwapVelocity();
                context.CleanUpPS();
            }

            // When ImpulseVelocity is off, only two targets are bound and velocity is not swapped
            // afterwards, so the emit step cannot alter velocity.
            if (this.ImpulseVelocity)
            {
                context.RenderTargetStack.Push(new IDxRenderTarget[] { temperature2, density2, velocity2 });
            }
            else
            {
                context.RenderTargetStack.Push(new IDxRenderTarget[] { temperature2, density2 });
            }
            this.EmitDelegate(context, this.temperature1, this.density1, this.velocity1);
            // These swaps make whatever the delegate drew into the second textures current.
            SwapTemperature();
            SwapDensity();
            if (this.ImpulseVelocity) SwapVelocity();
            context.RenderTargetStack.Pop();

            // The full-screen vertex stage is applied again, because the emit delegate may have
            // bound its own shaders while drawing.
            device.Primitives.ApplyFullTriVS(context);
            // Compute Divergence
            m_shader.SelectTechnique("Divergence");
            context.RenderTargetStack.Push(divergence);
            m_shader.SetBySemantic("VELOCITYTEXTURE", velocity1.ShaderView);
            m_shader.ApplyPass(context, 0);
            fulltri.Draw(context);
            context.RenderTargetStack.Pop();

            // Pressure restarts from zero on every step instead of reusing the previous solution.
            pressure1.Clear(context, new Color4(0, 0, 0, 0));
            // Jacobi iterations
            m_shader.SelectTechnique("Jacobi");
            // Each pass reads pressure1, writes pressure2 and then swaps, so pressure1 holds the
            // last result whether Iterations is odd or even. With zero iterations, the gradient
            // step sees the cleared zero pressure.
            for (int i = 0; i < Iterations; i++)
            {
                context.RenderTargetStack.Push(pressure2);
                m_shader.SetBySemantic("PRESSURETEXTURE", pressure1.ShaderView);
                m_shader.SetBySemantic("DIVERGENCETEXTURE", divergence.ShaderView);
                m_shader.ApplyPass(context, 0);
                fulltri.Draw(context);
                context.RenderTargetStack.Pop();
                SwapPressure();
            }

            // Apply gradient

            m_shader.SelectTechnique("SubstractGradient");
            context.RenderTargetStack.Push(velocity2);
            m_shader.SetBySemantic("PRESSURETEXTURE", pressure1.ShaderView);
            m_shader.SetBySemantic("VELOCITYTEXTURE", velocity1.ShaderView);
            m_shader.ApplyPass(context, 0);
            fulltri.Draw(context);
            context.RenderTargetStack.Pop();
            // The final swap leaves the divergence-corrected velocity in velocity1 for callers and
            // for the next Apply.
            SwapVelocity();
        }

        /// <summary>
        /// All targets are created together in SetSize, so velocity1 alone shows whether they
        /// exist. The fields are nulled, so a second call does nothing.
        /// </summary>
        public void DisposeTextures()
        {
            if (this.velocity1 != null)
            {
                velocity1.Dispose();
                velocity1 = null;
                velocity2.Dispose();
                velocity2 = null;

                temperature1.Dispose();
                temperature1 = null;
                temperature2.Dispose();
                temperature2 = null;

                density1.Dispose();
                density1 = null;
                density2.Dispose();
                density2 = null;

                pressure1.Dispose();
                pressure1 = null;
                pressure2.Dispose();
                pressure2 = null;

                divergence.Dispose();
                divergence = null;
            }
        }

        /// <summary>
        /// Releases the targets and the effect instance. The device and its shared triangle are
        /// left alone.
        /// </summary>
        public void Dispose()
        {
            this.DisposeTextures();
            m_shader.Dispose();
        }
    }
}
