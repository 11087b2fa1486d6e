/*
 * Renders a wave pattern texture in one GPU pass. The constructor binds a pixel-stage constant
 * buffer to a render command and registers WriteData as its callback. Apply stores the parameters
 * in c, picks the plain or alpha pipeline, and queues the command on the device's encoder. The
 * output is always RGBA8 UNorm, and the buffer is written from c only when the callback runs.
 */
using System;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Graphics.Direct3D11.Compositing;
using SharpDX;
using SeldaVik.Core.Graphics;
using SeldaVik.Core.IO;
using SeldaVik.Library.Graphics;

namespace SeldaVik.Library.Graphics.Direct3D11
{
    public class WaveGenerator : IDisposable
    {
        Direct3D11GraphicsDevice graphicsDevice;
        WaveShaders shaders;
        DynamicConstantBuffer constantBuffer;
        SinglePassRenderCommand renderCommand;

        public Texture2dReadView ReadView => renderCommand.ReadView;

        /// <summary>
        /// Declares one pixel-stage constant-buffer entry at slot 0 and points it at this object's
        /// buffer before registering the upload callback.
        /// </summary>
        public WaveGenerator(Direct3D11GraphicsDevice graphicsDevice)
        {
            if (graphicsDevice == null) { throw new ArgumentNullException(nameof(graphicsDevice)); }
            this.graphicsDevice = graphicsDevice;

            constantBuffer = this.graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer<cbuffer>();
            shaders = this.graphicsDevice.ShaderCollectionFactory.CreateShaderCollection(
                () => new WaveShaders(this.graphicsDevice), SchaderCollectionStorage.Default);

            var bindingTableBuilder = new ResourceBindingTableBuilder()
                .AddConstantBufferEntry(0, 1, ResourceBindingStageFlags.Pixel);
            renderCommand = new SinglePassRenderCommand(this.graphicsDevice, bindingTableBuilder, "Wave");
            renderCommand.ResourceTable.SetConstantBuffer(0, 0, constantBuffer.NativePointer);
            renderCommand.AddCallback(WriteData);
        }

        /// <summary>
        /// soft, invert and flipY are stored as 1 or 0. applyAlpha is not written to c; it only
        /// chooses between the two pipelines.
        /// </summary>
        public Texture2dReadView Apply(Size2 outputSize, bool generateMips, WaveShaders.Mode mode,
            Color4 color, float frequency, float offset,
            bool soft, bool invert, bool flipY, float gamma, bool applyAlpha)
        {
            c.color = color;
            c.frequency = frequency;
            c.offset = offset;
            c.soft = soft ? 1 : 0;
            // Aspect ratio as width over height: 1920 by 1080 gives about 1.778. Because this is
            // float division, a height of 0 gives infinity, or NaN when the width is also 0.
            c.ratio = (float)outputSize.Width / (float)outputSize.Height;
            c.invert = invert ? 1 : 0;
            c.flipY = flipY ? 1 : 0;
            c.gamma = gamma;
            
            renderCommand.SetOutputProperties(outputSize, generateMips, SharpDX.DXGI.Format.R8G8B8A8_UNorm);
            if (applyAlpha)
            {
                var pipeline = shaders.GetPipelineStateAlpha(mode);
                renderCommand.SetPipelineState(pipeline);
            }
            else
            {
                var pipeline = shaders.GetPipelineState(mode);
                renderCommand.SetPipelineState(pipeline);
            }

            graphicsDevice.CommandEncoder.PushBaseCommand(renderCommand);
            return renderCommand.ReadView;
        }

        /// <summary>
        /// Field order is the constant buffer layout and must match the shader's declaration: 16
        /// bytes of color followed by seven 4-byte values.
        /// </summary>
        struct cbuffer
        {
            public Color4 color;
            public float frequency;
            public float offset;
            public int soft;
            public float ratio;
            public int invert;
            public int flipY;
            public float gamma;
        }
        cbuffer c;

        /// <summary>
        /// Copies the whole of c into the constant buffer at the time the render command runs its
        /// callbacks.
        /// </summary>
        void WriteData(Direct3D11GraphicsContext graphicsContext)
        {
            graphicsContext.WriteConstantBuffer(constantBuffer, ref c);
        }

        /// <summary>
        /// Disposes the buffer and the command, then releases the shader collection back to the
        /// factory.
        /// </summary>
        public void Dispose()
        {
            constantBuffer.Dispose();
            renderCommand.Dispose();
            graphicsDevice.ShaderCollectionFactory.Release(shaders);
        }
    }
}
