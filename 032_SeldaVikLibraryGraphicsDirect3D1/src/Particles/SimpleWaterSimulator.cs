/*
 * Exposes a water-surface simulation, driven by an emitter texture, as an operator that returns
 * the resulting texture. A single SimpleWaterSimulation is created in the constructor together
 * with its shader collection, and every call reuses it. Each call applies the requested size,
 * optionally resets, then runs the given number of iterations with the attack, decay,
 * minimum-level and height settings.
 */
using System;
using SharpDX;
using SeldaVik.Runtime;
using SeldaVik.Runtime.Attributes;
using SeldaVik.Core.Attributes;
using SeldaVik.Core.Maths;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Graphics.Direct3D11.Algorithms;

namespace SeldaVik.Library.Graphics.Direct3D11.Particles
{
    [ServiceImporter]
    public class SimpleWaterSimulator : IDisposable
    {
        private Direct3D11GraphicsDevice graphicsDevice;
        private SimpleWaterSimulation builder;
        private SimpleWaterSimulationShaders shaders;

        public SimpleWaterSimulator(Direct3D11GraphicsDevice graphicsDevice)
        {
            this.graphicsDevice = graphicsDevice;
            this.shaders =
                this.graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<SimpleWaterSimulationShaders>(
                () => new SimpleWaterSimulationShaders(graphicsDevice));

            this.builder = new SimpleWaterSimulation(this.graphicsDevice, shaders);
        }
        [Operator(false)]
        [Metadata("flt.library.graphics.direct3d11.buffer.simplewatersimulation", "WaterSimulation", "Direct3D11", Author = "author", Help = Helps.simpleWaterSimulation, SubCategory = "" )]
        public Texture2dReadView This(
            [Default(1024)]
            int width,
            [Default(1024)]
            int height,
            [BoolBehaviour(BoolBehaviour.Bang)]
            bool reset,
            Texture2dReadView emitterTexture,
            [Default(1)]
            int iterationCount,
            float attack,
            float decay,
            float minimumLevel,
            float waterHeight)
        {
            // Without an emitter the call returns null before resizing or stepping, so the
            // simulation state is left as it was.
            if (emitterTexture == null)
            {
                return null;
            }
            // The size is applied on every call and before Reset, so a reset in the same call acts
            // on the simulation at the requested size.
            builder.SetSize(new Size2(width, height));
            if (reset)
            {
                builder.Reset(graphicsDevice.GraphicsContext);
            }
            builder.Apply(graphicsDevice.GraphicsContext, emitterTexture, iterationCount, attack, decay, minimumLevel, waterHeight);
            return builder.Result;
        }
        public void Dispose()
        {
            this.graphicsDevice.ShaderCollectionFactory.Release(shaders);
            // builder needs no null check because the constructor always creates it and nothing
            // here replaces it.
            builder.Dispose();
        }
    }
}
