/*
 * Generates a noise image into an output texture by queuing a single-pass render command. A ridge
 * flag chooses between two pipeline states, and floatingPoint chooses between 8-bit and 32-bit
 * float output. The constructor binds a dynamic constant buffer to the command and registers
 * WriteData as a callback. Each Apply stores frequency, offset, power, strength and valueOffset
 * into the shared struct c, sets pipeline and output, and pushes the command onto the device's
 * command encoder. The buffer is filled when the command invokes WriteData, from whatever c holds
 * at that time.
 */
using System;

using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Graphics.Direct3D11.Compositing;
using System.Runtime.InteropServices;
using SeldaVik.Core.Graphics;
using SharpDX;
using SharpDX.DXGI;

namespace SeldaVik.Library.Graphics.Direct3D11
{
    public class iqNoiseGenerator : IDisposable
    {
        /// <summary>
        /// Packed in order with no padding: two 8-byte Vector2 fields and three 4-byte floats, 28
        /// bytes.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        private struct cbuffer
        {
            public Vector2 frequency;
            public Vector2 offset;
            public float power;
            public float strength;
            public float valueOffset;
        }

        private Direct3D11GraphicsDevice graphicsDevice;
        private iQNoiseShaders shaders;

        private DynamicConstantBuffer constantBuffer;


        private SinglePassRenderCommand renderCommand;
        private cbuffer c;

        private bool ridge;

        public Texture2dReadView ReadView => renderCommand.ReadView;


        public iqNoiseGenerator(

           Direct3D11GraphicsDevice graphicsDevice)

        {
            if (graphicsDevice == null)
                throw new ArgumentNullException(nameof(graphicsDevice));

            this.graphicsDevice = graphicsDevice;

            constantBuffer = this.graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer<cbuffer>();

            shaders = this.graphicsDevice.ShaderCollectionFactory.CreateShaderCollection(() =>
            {
                return new iQNoiseShaders(this.graphicsDevice);
            });


            ResourceBindingTableBuilder builder = new ResourceBindingTableBuilder()
                        .AddConstantBufferEntry(0, 1, ResourceBindingStageFlags.Pixel);

            // No pipeline state is set here, because it depends on the ridge flag and is set by
            // every Apply.
            renderCommand = new SinglePassRenderCommand(this.graphicsDevice, builder, "iqNoise");
            renderCommand.ResourceTable.SetConstantBuffer(0, 0, constantBuffer.NativePointer);
            renderCommand.AddCallback(WriteData);


        }

        public Texture2dReadView Apply(Size2 outputSize, Vector2 frequency, Vector2 offset,
           float strength,float power, float valueOffset, bool ridge,
           bool floatingPoint, bool generateMips)
        {
            this.ridge = ridge;

            c.frequency = frequency;
            c.offset = offset;
            c.power = power;
            c.strength = strength;
            c.valueOffset = valueOffset;

            if(ridge)
            {
                PipelineState ps = shaders.GetPipelineStateRidge();
                renderCommand.SetPipelineState(ps);

            }
            else
            {
                PipelineState ps = shaders.GetPipelineState();
                renderCommand.SetPipelineState(ps);
            }

            // floatingPoint true gives R32G32B32A32_Float; false gives R8G8B8A8_UNorm.
            renderCommand.SetOutputProperties(outputSize, generateMips, floatingPoint ? Format.R32G32B32A32_Float : Format.R8G8B8A8_UNorm);

            // The same command object is pushed on every call, and its callback reads c only when
            // it runs.
            graphicsDevice.CommandEncoder.PushBaseCommand(renderCommand);

            return renderCommand.ReadView;
        }


        private void WriteData(Direct3D11GraphicsContext graphicsContext)
        {
            graphicsContext.WriteConstantBuffer(constantBuffer, ref c);
        }

        public void Dispose()
        {
            constantBuffer.Dispose();
            renderCommand.Dispose();
            graphicsDevice.ShaderCollectionFactory.Release(shaders);
        }
    }
}
