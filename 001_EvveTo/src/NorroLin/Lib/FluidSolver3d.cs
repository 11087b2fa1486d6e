/*
 * Runs a three-dimensional fluid step with compute shaders from one effect, dispatching thread
 * groups over 3D textures. Velocity lives in three textures. Index 0 is the current field, index 1
 * receives advection and projection output, and index 2 is scratch for the backward pass of the
 * corrective advection. Apply resizes from VolumeProperties, advects, and lets an OnImpulseRequest
 * handler write into texture 0. It then computes divergence, runs paired Jacobi passes over two
 * pressure textures and projects, finishing with a swap so Speed returns the new velocity. Every
 * dispatch is followed by a CleanUpCS call.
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
    public class FluidSolver3d
    {
        /// <summary>
        /// Grid size that Apply reads on every call, so changing it recreates the textures on the
        /// next Apply. Defaults to 128 in each dimension.
        /// </summary>
        public class Fluid3dVolumeProperties
        {
            public Fluid3dVolumeProperties()
            {
                this.DimX = 128;
                this.DimY = 128;
                this.DimZ = 128;
            }

            public int DimX { get; set; }
            public int DimY { get; set; }
            public int DimZ { get; set; }
        }

        /// <summary>
        /// Per-step options: Smoky is sent to the shader as 1 or 0, MaxCormack adds two corrective
        /// advection passes, and Iter sets how many Jacobi pairs run. Defaults are true, true and
        /// 10.
        /// </summary>
        public class Fluid3dSolveProperties
        {
            public Fluid3dSolveProperties()
            {
                this.Smoky = true;
                this.MaxCormack = true;
                this.Iter = 10;
            }

            public bool Smoky { get; set; }
            public bool MaxCormack { get; set; }
            public int Iter { get; set; }
        }

        RenderDevice device;
        EffectInstance m_shader;

        /// <summary>
        /// Slot 0 is the current velocity, slot 1 the advection and projection output, and slot 2
        /// the backward-advection result.
        /// </summary>
        DX11RenderTexture3D[] FTexSpeed = new DX11RenderTexture3D[3];
        /// <summary>
        /// Ping-pong pair whose solve always ends in slot 1, which Project reads and the Pressure
        /// property exposes.
        /// </summary>
        DX11RenderTexture3D[] FTexPressure = new DX11RenderTexture3D[2];

        DX11RenderTexture3D FTexDiverge;
        /// <summary>
        /// Single-channel texture written only by the Project pass.
        /// </summary>
        DX11RenderTexture3D FTexSpeedSize;

        public FluidSolver3d(RenderDevice device, IEffectManager shaderManager)
        {
            this.device = device;
            ShaderElement E = new ShaderElement("misc.fluids", "Fluid3d");
            m_shader = shaderManager.GetInstance(device, E);
        }

        public Fluid3dSolveProperties SolverProperties = new Fluid3dSolveProperties();
        public Fluid3dVolumeProperties VolumeProperties = new Fluid3dVolumeProperties();

        /// <summary>
        /// These read the array slots at call time, so after each Apply swap they return different
        /// textures.
        /// </summary>
        public DX11RenderTexture3D SpeedSize { get { return FTexSpeedSize; } }
        public DX11RenderTexture3D Speed { get { return FTexSpeed[0]; } }
        public DX11RenderTexture3D Pressure { get { return FTexPressure[1]; } }
        /// <summary>
        /// After Advect, slot 1 holds the advected velocity. Slot 0 is the texture the handler
        /// writes and the one the divergence pass then reads.
        /// </summary>
        public DX11RenderTexture3D DrawReadTexture { get { return FTexSpeed[1]; } }
        public DX11RenderTexture3D DrawWriteTexture { get { return FTexSpeed[0]; } }



        /// <summary>
        /// The textures must already exist, which means SetSize or Apply has run; otherwise the
        /// slots are null. Clears every field, including the pressure that the solver otherwise
        /// carries from frame to frame.
        /// </summary>
        public void Reset(RenderContext context)
        {
            this.FTexSpeed[0].Clear(context, Color4.Black);
            this.FTexSpeed[1].Clear(context, Color4.Black);
            this.FTexSpeed[2].Clear(context, Color4.Black);
            this.FTexPressure[0].Clear(context, Color4.Black);
            this.FTexPressure[1].Clear(context, Color4.Black);

            this.FTexDiverge.Clear(context, Color4.Black);
            this.FTexSpeedSize.Clear(context, Color4.Black);
        }

        public int DimX { get; protected set; }
        public int DimY { get; protected set; }
        public int DimZ { get; protected set; }


        /// <summary>
        /// Rebuilds only when a dimension changes, so calling with the same size keeps all state.
        /// Velocity textures use four 16-bit float channels and SpeedSize uses one.
        /// </summary>
        public void SetSize(int dimx, int dimy, int dimz)
        {
            if (this.DimX != dimx || this.DimY != dimy || this.DimZ != dimz)
            {
                this.DimX = dimx;
                this.DimY = dimy;
                this.DimZ = dimz;

                this.DisposeTextures();

                Format FasterFormat = Format.R16G16B16A16_Float;
                FTexSpeed[0] = new DX11RenderTexture3D(device, dimx, dimy, dimz, FasterFormat);
                FTexSpeed[1] = new DX11RenderTexture3D(device, dimx, dimy, dimz, FasterFormat);
                FTexSpeed[2] = new DX11RenderTexture3D(device, dimx, dimy, dimz, FasterFormat);

                // Pressure and divergence are a quarter of DimX wide, for example 32 for 128,
                // while height and depth stay full.
                FTexPressure[0] = new DX11RenderTexture3D(device, dimx / 4, dimy, dimz, FasterFormat);
                FTexPressure[1] = new DX11RenderTexture3D(device, dimx / 4, dimy, dimz, FasterFormat);

                FTexDiverge = new DX11RenderTexture3D(device, dimx / 4, dimy, dimz, FasterFormat);

                FasterFormat = Format.R16_Float;
                FTexSpeedSize = new DX11RenderTexture3D(device, dimx, dimy, dimz, FasterFormat);
            }
        }

        /// <summary>
        /// Each slot is checked and nulled on its own, so a partial set or a repeated call is
        /// handled.
        /// </summary>
        public void DisposeTextures()
        {
            if (this.FTexDiverge != null)
            {
                FTexDiverge.Dispose();
                FTexDiverge = null;
            }

            if (this.FTexSpeedSize != null)
            {
                FTexSpeedSize.Dispose();
                FTexSpeedSize = null;
            }

            if (this.FTexSpeed[0] != null)
            {
                FTexSpeed[0].Dispose();
                FTexSpeed[0] = null;
            }

            if (this.FTexSpeed[1] != null)
            {
                FTexSpeed[1].Dispose();
                FTexSpeed[1] = null;
            }

            if (this.FTexSpeed[2] != null)
            {
                FTexSpeed[2].Dispose();
                FTexSpeed[2] = null;
            }

            if (this.FTexPressure[0] != null)
            {
                FTexPressure[0].Dispose();
                FTexPressure[0] = null;
            }

            if (this.FTexPressure[1] != null)
            {
                FTexPressure[1].Dispose();
                FTexPressure[1] = null;
            }
        }

        public void Dispose()
        {
            this.DisposeTextures();
            m_shader.Dispose();
        }

        /// <summary>
        /// Handlers receive the advected velocity to read, the current velocity texture to write,
        /// and a dispatcher carrying the same group counts as the advection passes.
        /// </summary>
        public delegate void ImpulseRequestDelegate(RenderContext context, IDxTexture3D readtexture, IDxTexture3D writetexture, DX11NullDispatcher dispatcher);

        public event ImpulseRequestDelegate OnImpulseRequest;

        public void Apply(RenderContext context)
        {
            // Uses the volume settings every call, so resizing happens here and not when the
            // properties are set.
            SetSize(VolumeProperties.DimX, VolumeProperties.DimY, VolumeProperties.DimZ);

            this.SetSettings(context, this.SolverProperties.Smoky);
            this.Advect(context, this.SolverProperties.MaxCormack);

            if (this.OnImpulseRequest != null)
            {
                DX11NullDispatcher ndispatcher = new DX11NullDispatcher();
                // Rounds up in X, so DimX 100 gives 7 groups and 128 gives 8. Y and Z divide by 4
                // with truncation, so 130 gives 32.
                ndispatcher.X = (DimX + 15) / 16;
                ndispatcher.Y = DimY / 4;
                ndispatcher.Z = DimZ / 4;
                this.OnImpulseRequest(context, this.DrawReadTexture, this.DrawWriteTexture, ndispatcher);
            }

            // Runs again after the handler, clearing compute bindings and resending the constants
            // before the projection passes.
            this.SetSettings(context, this.SolverProperties.Smoky);
            this.DivergeAndProject(context, this.SolverProperties.Iter);
        }

        private void SetSettings(RenderContext context, bool smoky)
        {
            context.CleanUpCS();
            m_shader.SetBySemantic("DIMENSION", new Vector4(DimX, DimY, DimZ, 1f));
            m_shader.SetBySemantic("DIMENSION", new Vector4(DimX, DimY, DimZ, 1f));
            // Convert.ToInt32 turns true into 1 and false into 0.
            m_shader.SetBySemantic("SMOKY", Convert.ToInt32(smoky));
        }

        /// <summary>
        /// The first pass reads slot 0 and writes slot 1. With the corrective option, a backward
        /// pass reads slots 0 and 1 and writes slot 2, then a final pass reads slots 0 and 2 and
        /// writes back into slot 1. Either way, slot 1 ends with the advected field.
        /// </summary>
        private void Advect(RenderContext context, bool maxcormack)
        {
            m_shader.SelectTechnique("Advect");
            m_shader.SetBySemantic("SPEEDTEXTURE", FTexSpeed[0].ShaderView);
            m_shader.SetBySemantic("RWSPEEDTEXTURE", FTexSpeed[1].UnorderedView);
            m_shader.ApplyPass(context, 0);
            context.Context.Dispatch((this.DimX + 15) / 16, this.DimY / 4, this.DimZ / 4);
            context.CleanUpCS();

            // If maccormack - fix it
            if (maxcormack)
            {
                //Backward
                m_shader.SelectTechnique("AdvectBackward");
                m_shader.SetBySemantic("SPEEDTEXTURE", FTexSpeed[0].ShaderView);
                m_shader.SetBySemantic("SPEEDADVECTTEXTURE", FTexSpeed[1].ShaderView);
                m_shader.SetBySemantic("RWSPEEDTEXTURE", FTexSpeed[2].UnorderedView);
                m_shader.ApplyPass(context, 0);
                context.Context.Dispatch((this.DimX + 15) / 16, this.DimY / 4, this.DimZ / 4);
                context.CleanUpCS();

                // McCormack
                m_shader.SelectTechnique("AdvectMacCormack");
                m_shader.SetBySemantic("SPEEDTEXTURE", FTexSpeed[0].ShaderView);
                m_shader.SetBySemantic("SPEEDADVECTTEXTURE", FTexSpeed[2].ShaderView);
                m_shader.SetBySemantic("RWSPEEDTEXTURE", FTexSpeed[1].UnorderedView);
                m_shader.ApplyPass(context, 0);
                context.Context.Dispatch((this.DimX + 15) / 16, this.DimY / 4, this.DimZ / 4);
                context.CleanUpCS();
            }
        }

        /// <summary>
        /// Reads slot 1 and writes slot 0, the same pairing as the textures given to
        /// OnImpulseRequest.
        /// </summary>
        private void Draw(RenderContext context, Vector4 position, Vector4 speed)
        {
            m_shader.SetBySemantic("POSITION", position);
            m_shader.SetBySemantic("DRAG", speed);
            m_shader.SelectTechnique("DrawSphere");
            m_shader.SetBySemantic("SPEEDTEXTURE", FTexSpeed[1].ShaderView);
            m_shader.SetBySemantic("RWSPEEDTEXTURE", FTexSpeed[0].UnorderedView);

            m_shader.ApplyPass(context, 0);
            context.Context.Dispatch((this.DimX + 15) / 16, this.DimY / 4, this.DimZ / 4);
            context.CleanUpCS();
        }

        private void DivergeAndProject(RenderContext context, int iterations)
        {
            m_shader.SelectTechnique("Divergence");
            m_shader.SetBySemantic("SPEEDTEXTURE", FTexSpeed[0].ShaderView);
            m_shader.SetBySemantic("RWDIVERGENCETEXTURE", FTexDiverge.UnorderedView);
            m_shader.ApplyPass(context, 0);
            // This pass and those below use 64-wide groups in X, so DimX 128 gives (128 + 63) / 64
            // = 2 groups.
            context.Context.Dispatch((this.DimX + 63) / 64, this.DimY / 4, this.DimZ / 4);
            context.CleanUpCS();
            // Each iteration runs two passes, slot 1 to slot 0 and then back to slot 1, so Iter 10
            // gives 20 dispatches. Pressure is not cleared here, so each solve starts from the
            // previous frame's values.
            for (int i = 0; i < iterations; i++)
            {
                m_shader.SelectTechnique("Jacobi");
                m_shader.SetBySemantic("DIVERGENCETEXTURE", FTexDiverge.ShaderView);

                m_shader.SetBySemantic("PRESSURETEXTURE", FTexPressure[1].ShaderView);
                m_shader.SetBySemantic("RWPRESSURETEXTURE", FTexPressure[0].UnorderedView);
                m_shader.ApplyPass(context, 0);
                context.Context.Dispatch((this.DimX + 63) / 64, this.DimY / 4, this.DimZ / 4);
                context.CleanUpCS();

                m_shader.SetBySemantic("DIVERGENCETEXTURE", FTexDiverge.ShaderView);
                m_shader.SetBySemantic("PRESSURETEXTURE", FTexPressure[0].ShaderView);
                m_shader.SetBySemantic("RWPRESSURETEXTURE", FTexPressure[1].UnorderedView);
                m_shader.ApplyPass(context, 0);
                context.Context.Dispatch((this.DimX + 63) / 64, this.DimY / 4, this.DimZ / 4);
                context.CleanUpCS();
            }

            // Reads the current velocity and the final pressure, then writes the corrected
            // velocity to slot 1 and a single value per cell to SpeedSize.
            m_shader.SelectTechnique("Project");
            m_shader.SetBySemantic("SPEEDTEXTURE", FTexSpeed[0].ShaderView);
            m_shader.SetBySemantic("PRESSURETEXTURE", FTexPressure[1].ShaderView);
            m_shader.SetBySemantic("RWSPEEDTEXTURE", FTexSpeed[1].UnorderedView);
            m_shader.SetBySemantic("RWSPEEDSIZETEXTURE", FTexSpeedSize.UnorderedView);
            m_shader.ApplyPass(context, 0);
            context.Context.Dispatch((this.DimX + 63) / 64, this.DimY / 4, this.DimZ / 4);
            context.CleanUpCS();

            // Swapping makes the projected velocity slot 0, which Speed returns and the next
            // Advect reads.
            DX11RenderTexture3D rtTemp = FTexSpeed[0];
            FTexSpeed[0] = FTexSpeed[1];
            FTexSpeed[1] = rtTemp;
        }
    }
}
