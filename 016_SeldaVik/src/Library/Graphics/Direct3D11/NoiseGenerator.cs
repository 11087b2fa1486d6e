/*
 * Renders a procedural noise texture in one GPU pass. The constructor sets up a render command
 * whose only binding is a pixel-stage constant buffer and registers WriteData as its callback.
 * Apply stores the noise parameters in the field c, chooses the output format and pipeline from
 * the output type, and queues the command on the device's command encoder. The constant buffer is
 * filled from c by the callback rather than by Apply, and the returned read view is the command's
 * output.
 */
using System;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Graphics.Direct3D11.Compositing;
using SeldaVik.Core.Graphics;
using SeldaVik.Core.IO;
using SeldaVik.Library.Graphics;
using SharpDX;
using SharpDX.DXGI;

namespace SeldaVik.Library.Graphics.Direct3D11
{
    public class NoiseGenerator : IDisposable
    {
        /// <summary>
        /// Its integer value is passed to the shader as quality.
        /// </summary>
        public enum Interpolation
        {

            Linear = 0,
            Cubic = 1,
            Quintic = 2,
        }
        /// <summary>
        /// SingleValue produces a one-channel texture; the other three types produce four channels.
        /// </summary>
        public enum OutputType
        {
            SingleValue = 0,
            ColorValue = 1,
            Gradient = 2,
            GradientValue = 3,
        }

        Direct3D11GraphicsDevice graphicsDevice;
        NoisesShaders shaders;
        DynamicConstantBuffer constantBuffer;
        SinglePassRenderCommand renderCommand;

        public Texture2dReadView ReadView => renderCommand.ReadView;

        public NoiseGenerator(Direct3D11GraphicsDevice graphicsDevice)
        {
            if (graphicsDevice == null) { throw new ArgumentNullException(nameof(graphicsDevice)); }
            this.graphicsDevice = graphicsDevice;

            constantBuffer = this.graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer<cbuffer>();
            shaders = this.graphicsDevice.ShaderCollectionFactory.CreateShaderCollection(
                () => new NoisesShaders(graphicsDevice), SchaderCollectionStorage.Default);

            // Declares one constant-buffer entry at slot 0 for the pixel stage, matching the
            // buffer set on it just below.
            var bindingTableBuilder = new ResourceBindingTableBuilder()
                .AddConstantBufferEntry(0, 1, ResourceBindingStageFlags.Pixel);
            renderCommand = new SinglePassRenderCommand(this.graphicsDevice, bindingTableBuilder, "Noises");
            renderCommand.ResourceTable.SetConstantBuffer(0, 0, constantBuffer.NativePointer);
            // WriteData uploads c into the constant buffer when the command runs its callbacks.
            renderCommand.AddCallback(WriteData);
        }

        /// <summary>
        /// Only records state; the values reach the GPU later through WriteData, so c then holds
        /// the values of the most recent call. The returned view is the same object as ReadView.
        /// </summary>
        public Texture2dReadView Apply(
            Size2 outputSize, bool generateMips, OutputType outputType, bool floatingPoint,
            NoisesShaders.Mode mode, Color4 color, Vector3 offset, Vector3 frequency, float lacunarity,
            float persistence, int octaves, int initialSeed, Interpolation interpolation, float gamma,
            bool ridge, float bias, float scale, float epsilon)
        {
            c.color = color;
            c.offset = offset;
            c.persistence = persistence;
            c.frequency = frequency;
            c.lacunarity = lacunarity;
            c.octaves = octaves;
            c.initialSeed = initialSeed;
            // Interpolation is stored as its integer value, so Linear, Cubic and Quintic become 0,
            // 1 and 2.
            c.quality = (int)interpolation;
            c.gamma = gamma;
            c.ridge = ridge ? 1 : 0;
            c.bias = bias;
            c.scale = scale;
            c.epsilon = epsilon;
            
            Format format;
            // For example, SingleValue with floatingPoint false gives R8_UNorm, and ColorValue
            // with floatingPoint true gives R32G32B32A32_Float.
            if(outputType ==  OutputType.SingleValue)
            {
                if (floatingPoint) { format = Format.R32_Float; } else { format = Format.R8_UNorm; }
            }
            else
            {
                if (floatingPoint) { format = Format.R32G32B32A32_Float; } else { format = Format.R8G8B8A8_UNorm; }
            }
            
            renderCommand.SetOutputProperties(outputSize, generateMips, format);
            // An OutputType value outside the four named ones sets no pipeline here, leaving
            // whatever an earlier call set.
            if(outputType == OutputType.SingleValue)
            {
                var pipeline = shaders.GetPipelineState_SingleChannel(mode);
                renderCommand.SetPipelineState(pipeline);
            }
            else if(outputType == OutputType.ColorValue)
            {
                var pipeline = shaders.GetPipelineState(mode);
                renderCommand.SetPipelineState(pipeline);
            }
            else if(outputType == OutputType.Gradient)
            {
                var pipeline = shaders.GetPipelineState_Gradient(mode);
                renderCommand.SetPipelineState(pipeline);
            }
            else if(outputType == OutputType.GradientValue)
            {
                var pipeline = shaders.GetPipelineState_GradientAlpha(mode);
                renderCommand.SetPipelineState(pipeline);
            }

            graphicsDevice.CommandEncoder.PushBaseCommand(renderCommand);
            return renderCommand.ReadView;
        }
        
        /// <summary>
        /// Field order is the constant buffer layout and must match the shader's declaration. Each
        /// Vector3 is followed by a float, so the pair fills one 16-byte HLSL register.
        /// </summary>
        struct cbuffer
        {
            public Color4 color;
            public Vector3 offset;
            public float persistence;
            public Vector3 frequency;
            public float lacunarity;
            public int octaves;
            public int initialSeed;
            public int quality;
            public float gamma;
            public int ridge;
            public float bias;
            public float scale;
            public float epsilon;
        }
        cbuffer c;

        void WriteData(Direct3D11GraphicsContext graphicsContext)
        {
            graphicsContext.WriteConstantBuffer(constantBuffer, ref c);
        }
        /// <summary>
        /// The shader collection goes back to the factory with Release instead of being disposed
        /// here.
        /// </summary>
        public void Dispose()
        {
            constantBuffer.Dispose();
            renderCommand.Dispose();
            graphicsDevice.ShaderCollectionFactory.Release(shaders);
        }
    }
}
