/*
 * Runs a grid-based 3D fluid simulation on the GPU with compute shaders, keeping velocity,
 * temperature, density and pressure in pairs of volume textures. SetSize must be called first: it
 * builds or rebuilds the nine textures and stores the inverse grid size. Each Apply uploads the
 * tuning values to one constant buffer and runs the passes in a fixed order: advect velocity,
 * temperature and density, optional buoyancy and emission, divergence, a number of Jacobi pressure
 * iterations, then gradient subtraction. Every pass reads the first texture of a pair, writes the
 * second, then swaps them, so the public read views show the newest state.
 */
using System;
using System.Linq;
using SeldaVik.Core.Graphics;
using SharpDX.Direct3D11;
using SharpDX;
using SharpDX.DXGI;
using SharpDX.Direct3D;
using System.Runtime.InteropServices;

namespace SeldaVik.Graphics.Direct3D11.Algorithms
{
    public class FluidSolver3d : IDisposable
    {
        /*
         * This is based on "GPU Gems Chapter 30. Real time simulation and rendering of 3D fluids"
         */

        [StructLayout(LayoutKind.Sequential)]
        private struct cbData
        {
            /// <summary>
            /// Sequential layout fixes the byte order written to the buffer, so fields must keep
            /// the order and types the shader expects; the 12-byte vector and TimeStep together
            /// fill the first 16 bytes. SetSize sets this field, Apply sets all the others.
            /// </summary>
            public Vector3 inverseDimensions;

            public float TimeStep;
            public float VelocityDissipation;
            public float TemperatureDissipation;
            public float DensityDissipation;

            public float Sigma;
            public float Kappa;

            public float AmbientTemperature;

            /// <summary>
            /// GradientScale, Alpha and HalfInverseCellSize are derived from cellsize in Apply, not
            /// copied straight from the public fields of similar name.
            /// </summary>
            public float GradientScale;
            public float Alpha;
            public float InverseBeta;
            public float HalfInverseCellSize;
        }
        Direct3D11GraphicsDevice graphicsDevice;

        /// <summary>
        /// Read slots in the compute stage; the emit pass also uses read slots 5 to 7 for its
        /// sources, while write views use their own slots 0 to 2.
        /// </summary>
        const int VelocityTextureSlot = 0;
        const int DensityTextureSlot = 1;
        const int TemperatureTextureSlot = 2;
        const int PressureTextureSlot = 3;
        const int DivergenceTextureSlot = 4;
        Fluid3dShaders shaders;
        /// <summary>
        /// One constant buffer shared by every pass, rewritten at the start of each Apply.
        /// </summary>
        DynamicConstantBuffer dataBuffer;


        /// <summary>
        /// Velocity uses a four-channel format, while temperature, density and pressure use
        /// single-channel formats.
        /// </summary>
        WriteableVolumeTexturetWithReadView velocity1;
        /// <summary>
        /// Each quantity except divergence has two textures: a pass reads the one ending in 1 and
        /// writes the one ending in 2, and the swap afterwards leaves the latest values in the 1
        /// field.
        /// </summary>
        WriteableVolumeTexturetWithReadView velocity2;
        WriteableVolumeTexturetWithReadView temperature1;
        WriteableVolumeTexturetWithReadView temperature2;
        WriteableVolumeTexturetWithReadView density1;
        WriteableVolumeTexturetWithReadView density2;
        WriteableVolumeTexturetWithReadView pressure1;
        WriteableVolumeTexturetWithReadView pressure2;
        /// <summary>
        /// Divergence has one texture, since it is written once per Apply and then only read by the
        /// Jacobi passes.
        /// </summary>
        WriteableVolumeTexturetWithReadView divergence;


        /// <summary>
        /// These read the 1 fields at call time, so after Apply they return the newest results, but
        /// a view taken earlier can point to a texture that a later swap made the write target.
        /// </summary>
        public Texture3dReadView Velocity => velocity1.ReadView;
        public Texture3dReadView Temperature => temperature1.ReadView;
        public Texture3dReadView Density => density1.ReadView;
        public Texture3dReadView Pressure => pressure1.ReadView;



        /// <summary>
        /// Copied to the constant buffer on each Apply, like the properties below, so changes take
        /// effect on the next call.
        /// </summary>
        public float AmbientTemperature;
        // size of a work group:
        readonly Int3 groupSize = new Int3(16, 4, 4);



        /// <summary>
        /// To disable thermal buyancy effects by temperature differences set this to false.
        /// This can be usefull when you want to emit heat very strongly without the motion
        /// """"explosing""""(that results from the additional pressure gradient deriving from the 
        /// heat differences).
        /// </summary>
        public bool Buyoancy { get; set; }



        /// <summary>
        /// TimeStep, Sigma and Kappa pass unchanged into the constant buffer; all three start at
        /// zero.
        /// </summary>
        public float TimeStep { get; set; }

        public float Sigma { get; set; }

        public float Kappa { get; set; }

        /// <summary>
        /// Number of Jacobi passes per Apply; zero or less skips the loop, leaving pressure at the
        /// zero it was cleared to, so gradient subtraction sees no pressure.
        /// </summary>
        public int Iterations { get; set; }



        /// <summary>
        /// Multiplier on the derived gradient scale; with the default cell size 1.25 the uploaded
        /// value is 1.125 / 1.25 * 1 = 0.9.
        /// </summary>
        public float GradientScale = 1f;
        public float InverseBeta = 1.0f / 6.0f;


        /// <summary>
        /// The three dissipation factors are copied unchanged into the constant buffer on each
        /// Apply.
        /// </summary>
        public float TemperatureDissipation = 0.99f;
        public float VelocityDissipation = 0.99f;
        public float DensityDissipation = 0.9999f;

        /// <summary>
        /// Not settable from outside; Apply derives GradientScale, Alpha and HalfInverseCellSize
        /// from it.
        /// </summary>
        float cellsize = 1.25f;
        /// <summary>
        /// Kept as a field so the inverse dimensions set by SetSize survive until Apply uploads the
        /// buffer.
        /// </summary>
        cbData data;

        /// <summary>
        /// Obtains the shader collection from the device's factory, which Dispose hands back
        /// through Release, and creates a constant buffer for cbData; no textures exist until
        /// SetSize.
        /// </summary>
        public FluidSolver3d(Direct3D11GraphicsDevice graphicsDevice)
        {
            this.graphicsDevice = graphicsDevice;
            shaders = this.graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<Fluid3dShaders>();
            dataBuffer = graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer<cbData>();

        }

        /// <summary>
        /// Records the precision of the current textures so SetSize can tell when a change of
        /// resolution needs new ones.
        /// </summary>
        bool isHighres;
        /// <summary>
        /// Precondition for Apply. A new size or precision disposes all textures and forces a reset
        /// so the new ones are cleared too; passing reset alone clears the existing textures
        /// without reallocating.
        /// </summary>
        public void SetSize(Direct3D11GraphicsContext graphicsContext, SharpDX.Int3 size, bool highResolution, bool reset)
        {

            // High resolution picks 32-bit floats per channel, otherwise 16-bit halves; for a 128
            // x 128 x 128 grid a four-channel texture takes 32 MiB at 32 bits and 16 MiB at 16
            // bits.
            Format tempPresOrDivergenceFormat = highResolution ? Format.R32_Float : Format.R16_Float;
            Format velFormat = highResolution ? Format.R32G32B32A32_Float : Format.R16G16B16A16_Float;
            Format densFormat = highResolution ? Format.R32G32B32A32_Float : Format.R16G16B16A16_Float;


            // Only an existing set can be stale; velocity1 stands for all nine because this class
            // always creates and disposes them together.
            if (velocity1 != null && (velocity1.Size != size || highResolution != isHighres))
            {
                SeldaVik.Core.Utilities.SafeDispose(ref temperature1);
                SeldaVik.Core.Utilities.SafeDispose(ref temperature2);
                SeldaVik.Core.Utilities.SafeDispose(ref density1);
                SeldaVik.Core.Utilities.SafeDispose(ref density2);
                SeldaVik.Core.Utilities.SafeDispose(ref velocity1);
                SeldaVik.Core.Utilities.SafeDispose(ref velocity2);
                SeldaVik.Core.Utilities.SafeDispose(ref pressure1);
                SeldaVik.Core.Utilities.SafeDispose(ref pressure2);
                SeldaVik.Core.Utilities.SafeDispose(ref divergence);
                reset = true;
                this.isHighres = highResolution;

            }



            // Each using block disposes the temporary render target once the wrapper with read,
            // render and unordered views has been built from it.
            if (velocity1 == null)
            {
                this.isHighres = highResolution;

                using (var velTemp = graphicsDevice.ResourceFactory.CreateVolumeRenderTarget(size, velFormat, true))
                    velocity1 = WriteableVolumeTexturetWithReadView.FromRenderTarget(velTemp);

                using (var velTemp = graphicsDevice.ResourceFactory.CreateVolumeRenderTarget(size, velFormat, true))
                    velocity2 = WriteableVolumeTexturetWithReadView.FromRenderTarget(velTemp);


                using (var velTemp = graphicsDevice.ResourceFactory.CreateVolumeRenderTarget(size, tempPresOrDivergenceFormat, true))
                    temperature1 = WriteableVolumeTexturetWithReadView.FromRenderTarget(velTemp);


                using (var velTemp = graphicsDevice.ResourceFactory.CreateVolumeRenderTarget(size, tempPresOrDivergenceFormat, true))
                    temperature2 = WriteableVolumeTexturetWithReadView.FromRenderTarget(velTemp);


                using (var velTemp = graphicsDevice.ResourceFactory.CreateVolumeRenderTarget(size, tempPresOrDivergenceFormat, true))
                    density1 = WriteableVolumeTexturetWithReadView.FromRenderTarget(velTemp);


                using (var velTemp = graphicsDevice.ResourceFactory.CreateVolumeRenderTarget(size, tempPresOrDivergenceFormat, true))
                    density2 = WriteableVolumeTexturetWithReadView.FromRenderTarget(velTemp);


                using (var velTemp = graphicsDevice.ResourceFactory.CreateVolumeRenderTarget(size, tempPresOrDivergenceFormat, true))
                    pressure1 = WriteableVolumeTexturetWithReadView.FromRenderTarget(velTemp);


                using (var velTemp = graphicsDevice.ResourceFactory.CreateVolumeRenderTarget(size, tempPresOrDivergenceFormat, true))
                    pressure2 = WriteableVolumeTexturetWithReadView.FromRenderTarget(velTemp);

                // Divergence is created with the four-channel format chosen above.
                using (var velTemp = graphicsDevice.ResourceFactory.CreateVolumeRenderTarget(size, densFormat, true))
                    divergence = WriteableVolumeTexturetWithReadView.FromRenderTarget(velTemp);

            }


            // Clearing to black sets every channel to zero: no velocity, temperature, density or
            // pressure anywhere.
            if (reset)
            {
                graphicsContext.ClearRenderTarget(temperature1.RenderView, Color4.Black);
                graphicsContext.ClearRenderTarget(temperature2.RenderView, Color4.Black);
                graphicsContext.ClearRenderTarget(density1.RenderView, Color4.Black);
                graphicsContext.ClearRenderTarget(density2.RenderView, Color4.Black);
                graphicsContext.ClearRenderTarget(velocity1.RenderView, Color4.Black);
                graphicsContext.ClearRenderTarget(velocity2.RenderView, Color4.Black);
                graphicsContext.ClearRenderTarget(pressure1.RenderView, Color4.Black);
                graphicsContext.ClearRenderTarget(pressure2.RenderView, Color4.Black);
                graphicsContext.ClearRenderTarget(divergence.RenderView, Color4.Black);
            }

            // Stored for the next Apply rather than written now; a 64 x 32 x 32 grid gives
            // (0.015625, 0.03125, 0.03125).
            data.inverseDimensions = new Vector3(1.0f / size.X, 1.0f / size.Y, 1.0f / size.Z);



        }

        /// <summary>
        /// Each helper binds the current 1 texture of its quantity to that quantity's fixed read
        /// slot, so it must be called after any swap to pick up the latest texture.
        /// </summary>
        private void AttachVelocity(Direct3D11GraphicsContext graphicsContext)
        {
            graphicsContext.ResourceBindings.AttachTextureReadView(velocity1.ReadView, VelocityTextureSlot, ResourceBindingStageFlags.Compute);
        }
        private void AttachPressure(Direct3D11GraphicsContext graphicsContext)
        {
            graphicsContext.ResourceBindings.AttachTextureReadView(pressure1.ReadView, PressureTextureSlot, ResourceBindingStageFlags.Compute);
        }
        private void AttachDensity(Direct3D11GraphicsContext graphicsContext)
        {
            graphicsContext.ResourceBindings.AttachTextureReadView(density1.ReadView, DensityTextureSlot, ResourceBindingStageFlags.Compute);
        }
        private void AttachDivergence(Direct3D11GraphicsContext graphicsContext)
        {
            graphicsContext.ResourceBindings.AttachTextureReadView(divergence.ReadView, DivergenceTextureSlot, ResourceBindingStageFlags.Compute);
        }
        private void AttachTemperature(Direct3D11GraphicsContext graphicsContext)
        {
            graphicsContext.ResourceBindings.AttachTextureReadView(temperature1.ReadView, TemperatureTextureSlot, ResourceBindingStageFlags.Compute);
        }
        /// <summary>
        /// Advances the simulation one step. The emit textures are only read when doEmit is true
        /// and go to read slots 5, 6 and 7 for velocity, density and temperature.
        /// </summary>
        public void Apply(Direct3D11GraphicsContext graphicsContext, bool doEmit, Texture3dReadView emitVelocityTexture, Texture3dReadView emitDensityTexture, Texture3dReadView emitTemperatureTexture)
        {
            var dc = (DeviceContext)graphicsContext;
            //ensure your target is not null!
            var size = velocity1.Size;

            // With the default cell size 1.25 the derived values are GradientScale 0.9 times the
            // public factor, Alpha -1.5625 and HalfInverseCellSize 0.4.
            data.TimeStep = TimeStep;
            data.Sigma = Sigma;
            data.Kappa = Kappa;
            data.AmbientTemperature = AmbientTemperature;
            data.GradientScale = 1.125f / cellsize * GradientScale;
            data.Alpha = -cellsize * cellsize;
            data.InverseBeta = InverseBeta;
            data.HalfInverseCellSize = 0.5f / cellsize;
            data.VelocityDissipation = VelocityDissipation;
            data.TemperatureDissipation = TemperatureDissipation;
            data.DensityDissipation = DensityDissipation;

            // Written once before any dispatch, so every pass in this call sees the same values.
            graphicsContext.WriteConstantBuffer(dataBuffer, ref data);


            //the constant buffer:
            graphicsContext.ResourceBindings.AttachConstantBuffer(dataBuffer, 0, ResourceBindingStageFlags.Compute);
            // Linear clamp sampling in slot 0 is shared by all passes; clamping keeps lookups at
            // the grid border from wrapping to the opposite side.
            graphicsContext.ResourceBindings.AttachSampler(graphicsDevice.RenderStates.Sampler.GetState(SamplerStatePreset.LinearClamp), 0, ResourceBindingStageFlags.Compute);


            // Velocity is advected first; since velocity1 then holds the result, temperature and
            // density below are moved by the already advected velocity.
            graphicsContext.SetComputeState(shaders.AdvectVelocity());
            graphicsContext.ResourceBindings.AttachComputeTextureWriteView(velocity2.UnorderedView, 0);
            AttachVelocity(graphicsContext);
            graphicsContext.DispatchXYZ(size, groupSize);
            // After each swap velocity1 names the texture just written and velocity2 the old one,
            // which the next velocity pass may overwrite.
            SharpDX.Utilities.Swap(ref velocity1, ref velocity2);

            graphicsContext.SetComputeState(shaders.AdvectTemperature());
            graphicsContext.ResourceBindings.AttachComputeTextureWriteView(temperature2.UnorderedView, 0);
            AttachVelocity(graphicsContext);
            AttachTemperature(graphicsContext);
            graphicsContext.DispatchXYZ(size, groupSize);
            SharpDX.Utilities.Swap(ref temperature1, ref temperature2);


            graphicsContext.SetComputeState(shaders.AdvectDensity());
            graphicsContext.ResourceBindings.AttachComputeTextureWriteView(density2.UnorderedView, 0);
            AttachVelocity(graphicsContext);
            AttachDensity(graphicsContext);
            graphicsContext.DispatchXYZ(size, groupSize);
            SharpDX.Utilities.Swap(ref density1, ref density2);

            // Buoyancy reads velocity, density and temperature and writes a new velocity, after
            // advection and before emission.
            if (Buyoancy)
            {
                graphicsContext.SetComputeState(shaders.Buoyancy());
                graphicsContext.ResourceBindings.AttachComputeTextureWriteView(velocity2.UnorderedView, 0);
                AttachVelocity(graphicsContext);
                AttachDensity(graphicsContext);
                AttachTemperature(graphicsContext);
                graphicsContext.DispatchXYZ(size, groupSize);
                SharpDX.Utilities.Swap(ref velocity1, ref velocity2);
                graphicsContext.ResourceBindings.DetachResourceReadViews(0, 3, ResourceBindingStageFlags.Pixel);
            }


            // Emission writes three outputs in one dispatch, so all three pairs are swapped
            // together afterwards.
            if (doEmit)
            {
                graphicsContext.SetComputeState(shaders.Emit());
                graphicsContext.ResourceBindings.AttachComputeTextureWriteView(velocity2.UnorderedView, 0);
                graphicsContext.ResourceBindings.AttachComputeTextureWriteView(density2.UnorderedView, 1);
                graphicsContext.ResourceBindings.AttachComputeTextureWriteView(temperature2.UnorderedView, 2);
                AttachVelocity(graphicsContext);
                AttachTemperature(graphicsContext);
                AttachDensity(graphicsContext);
                graphicsContext.ResourceBindings.AttachTextureReadView(emitVelocityTexture, 5, ResourceBindingStageFlags.Compute);
                graphicsContext.ResourceBindings.AttachTextureReadView(emitTemperatureTexture, 7, ResourceBindingStageFlags.Compute);
                graphicsContext.ResourceBindings.AttachTextureReadView(emitDensityTexture, 6, ResourceBindingStageFlags.Compute);
                graphicsContext.DispatchXYZ(size, groupSize);
                SharpDX.Utilities.Swap(ref velocity1, ref velocity2);
                SharpDX.Utilities.Swap(ref density1, ref density2);
                SharpDX.Utilities.Swap(ref temperature1, ref temperature2);
                // Write slot 0 stays bound because the divergence pass rebinds it right away.
                graphicsContext.ResourceBindings.DetachComputeResourceWriteView(1);
                graphicsContext.ResourceBindings.DetachComputeResourceWriteView(2);
                graphicsContext.ResourceBindings.DetachResourceReadViews(0, 8, ResourceBindingStageFlags.Pixel);
            }

            // No swap: divergence has a single texture, which the Jacobi loop reads from its own
            // slot.
            graphicsContext.SetComputeState(shaders.Divergence());
            graphicsContext.ResourceBindings.AttachComputeTextureWriteView(divergence.UnorderedView, 0);
            AttachVelocity(graphicsContext);
            graphicsContext.DispatchXYZ(size, groupSize);


            // Solve for pressure, given divergence:
            graphicsContext.SetComputeState(shaders.Jacobi());
            // Every step starts the iteration from zero pressure, so no pressure carries over
            // between Apply calls.
            graphicsContext.ClearRenderTarget(pressure1.RenderView, Color4.Black);
            graphicsContext.ResourceBindings.AttachComputeTextureWriteView(pressure2.UnorderedView, 0);
            AttachDivergence(graphicsContext);
            // Each iteration reads pressure1, writes pressure2 and swaps; the read slot is
            // detached so the texture about to become the write target is not bound for reading at
            // the same time, which Direct3D 11 does not allow. With Iterations at 3, pressure1
            // ends holding the third result.
            for (int i = 0; i < Iterations; ++i)
            {
                graphicsContext.ResourceBindings.AttachComputeTextureWriteView(pressure2.UnorderedView, 0);
                AttachPressure(graphicsContext);
                graphicsContext.DispatchXYZ(size, groupSize);
                SharpDX.Utilities.Swap(ref pressure1, ref pressure2);
                graphicsContext.ResourceBindings.DetachResourceReadViews(PressureTextureSlot, 1, ResourceBindingStageFlags.Compute);
            }
            // Subtracts the gradient of the final pressure1 from velocity; the last lines unbind
            // write slot 0 and read slots 0 to 7 so the textures can be used elsewhere after
            // Apply.
            graphicsContext.SetComputeState(shaders.SubtractGradient());
            graphicsContext.ResourceBindings.AttachComputeTextureWriteView(velocity2.UnorderedView, 0);
            AttachVelocity(graphicsContext);
            AttachPressure(graphicsContext);
            graphicsContext.DispatchXYZ(size, groupSize);
            SharpDX.Utilities.Swap(ref velocity1, ref velocity2);
            graphicsContext.ResourceBindings.DetachComputeResourceWriteView(0);
            graphicsContext.ResourceBindings.DetachResourceReadViews(0, 8, ResourceBindingStageFlags.Compute);
        }

        /// <summary>
        /// Disposes the buffer and all nine textures, and hands the shader collection back to the
        /// factory that created it instead of disposing it here.
        /// </summary>
        public void Dispose()
        {
            SeldaVik.Core.Utilities.SafeDispose(ref dataBuffer);
            SeldaVik.Core.Utilities.SafeDispose(ref temperature1);
            SeldaVik.Core.Utilities.SafeDispose(ref temperature2);
            SeldaVik.Core.Utilities.SafeDispose(ref density1);
            SeldaVik.Core.Utilities.SafeDispose(ref density2);
            SeldaVik.Core.Utilities.SafeDispose(ref velocity1);
            SeldaVik.Core.Utilities.SafeDispose(ref velocity2);
            SeldaVik.Core.Utilities.SafeDispose(ref pressure1);
            SeldaVik.Core.Utilities.SafeDispose(ref pressure2);
            SeldaVik.Core.Utilities.SafeDispose(ref divergence);
            graphicsDevice.ShaderCollectionFactory.Release(shaders);
        }



    }

}
