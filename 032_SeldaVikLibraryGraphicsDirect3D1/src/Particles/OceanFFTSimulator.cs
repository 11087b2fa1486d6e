/*
 * Runs an FFT-based ocean simulation as an operator that outputs displacement and gradient
 * textures on every call. The constructor creates a shader collection, one FFT512x512 processor
 * and a first simulator built from the default oceanParameter. The shaders and the FFT processor
 * outlive any single simulator and are handed to each new one. The wave-shape inputs only reach
 * the simulation when a reset bang rebuilds the simulator. deltaTime, choppyness and gridScale
 * apply on every step.
 */
using System;
using SharpDX;
using SharpDX.Direct3D11;
using SeldaVik.Runtime.Attributes;
using SeldaVik.Runtime;
using SeldaVik.Core;
using SeldaVik.Core.Attributes;
using SeldaVik.Core.Maths;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Graphics.Direct3D11.Algorithms;
using Utilities = SeldaVik.Core.Utilities;

namespace SeldaVik.Library.Graphics.Direct3D11.Particles
{
    [ServiceImporter]
    public class OceanFFTSimulator : IDisposable
    {
        private Direct3D11GraphicsDevice graphicsDevice;
        private OceanSimulator builder;
        private OceanSimulationShaders shaders;
        private FFT512x512 fftProcessor;

        /// <summary>
        /// A reset overwrites this field in place, so its values persist into later resets.
        /// dmap_dim and time_scale are never overwritten by This, so they keep 512 and 0.8 for the
        /// object's lifetime.
        /// </summary>
        OceanParameter oceanParameter = new OceanParameter()
        {
            choppy_scale = 1.3f,
            dmap_dim = 512,
            patch_length = 2000.0f,
            time_scale = 0.8f,
            wave_amplitude = 0.35f,
            wind_dependency = 1.07f,
            wind_dir = new Vector2(0.8f, 0.6f),
            wind_speed = 600.0f
        };
        public OceanFFTSimulator(Direct3D11GraphicsDevice graphicsDevice)
        {
            this.graphicsDevice = graphicsDevice;
            this.shaders =
                this.graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<OceanSimulationShaders>(
                () => new OceanSimulationShaders(graphicsDevice));


            this.fftProcessor = new FFT512x512(this.graphicsDevice, 3);
            // Building a simulator here means builder is never null in This, so the output
            // textures are valid even if no reset ever arrives.
            this.builder = new OceanSimulator(oceanParameter, graphicsDevice, shaders, fftProcessor);
        }
        public void Dispose()
        {
            this.graphicsDevice.ShaderCollectionFactory.Release(shaders);
            Utilities.SafeDispose(ref fftProcessor);
            Utilities.SafeDispose(ref builder);
        }
        [Operator(false)]
        [Metadata("flt.library.graphics.direct3d11.buffer.oceansimulator", "OceanSimulation", "Direct3D11", Author = "author", Help = Helps.oceanSimulation, SubCategory = "")]
        public void This(
            out Texture2dReadView displacementTexture,
            out Texture2dReadView gradientTexture,
            [BoolBehaviour(BoolBehaviour.Bang)]
            bool reset,
            Vector2 windDirection,
            float deltaTime = 0.01f,
            float choppyness = 1.3f,
            float gridScale = 1f,

            float choppynessScale = 1.3f,
            float waveAmplitude = 0.35f,
            float windDependency = 1.07f,
            float windSpeed = 600.0f,
            float patchLength = 2000.0f,

            bool enabled = true
            )
        {
            if (reset)
            {
                // Only the simulator is replaced here. The shared fftProcessor and shaders stay
                // alive and are passed to the new one.
                Utilities.SafeDispose(ref builder);

                oceanParameter.choppy_scale = choppynessScale;
                oceanParameter.patch_length = patchLength;
                oceanParameter.wave_amplitude = waveAmplitude;
                oceanParameter.wind_dependency = windDependency;
                oceanParameter.wind_dir = windDirection;
                oceanParameter.wind_speed = windSpeed;
                builder = new OceanSimulator(oceanParameter, graphicsDevice, shaders, fftProcessor);
            }
            // When disabled, the textures from the last step are returned again unchanged.
            if (enabled)
            {
                builder.Step(graphicsDevice.GraphicsContext, deltaTime, choppyness, gridScale);
            }
            displacementTexture = builder.Displacement;
            gradientTexture = builder.Gradient;
        }
    }
}
