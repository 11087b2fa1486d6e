/*
 * Renders a checkerboard-style image into an output texture. It does this by queuing a single-pass
 * render command whose pixel stage is bound to a dynamic constant buffer holding two colors and
 * two integers. The constructor builds the command once, sets its only pipeline state, binds the
 * buffer and registers WriteData as a callback. Each Apply only stores new parameters in the
 * shared struct c, sets output size and format, and pushes the command onto the device's command
 * encoder. The buffer is filled when the command invokes WriteData, from whatever c holds at that
 * moment.
 */
using System;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Graphics.Direct3D11.Compositing;
using System.Runtime.InteropServices;
using SharpDX;
using SharpDX.DXGI;

namespace SeldaVik.Library.Graphics.Direct3D11
{
    public class CheckerboardGenerator : IDisposable
    {
        /// <summary>
        /// Sequential layout with Pack = 1 writes the fields back to back in declaration order: two
        /// 16-byte Color4 values and two 4-byte ints, 40 bytes in all.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        private struct cbuffer
        {
            public Color4 color1;
            public Color4 color2;
            public Int32 x;
            public Int32 y;
        }

        private Direct3D11GraphicsDevice graphicsDevice;
        private CheckerBoardShaders shaders;

        private DynamicConstantBuffer constantBuffer;


        private SinglePassRenderCommand renderCommand;
        private cbuffer c;

   

        public Texture2dReadView ReadView => renderCommand.ReadView;


        public CheckerboardGenerator(
           Direct3D11GraphicsDevice graphicsDevice)

        {
            if (graphicsDevice == null)
                throw new ArgumentNullException(nameof(graphicsDevice));

            this.graphicsDevice = graphicsDevice;

            // Sized from cbuffer, so the buffer holds exactly one copy of the struct.
            constantBuffer = this.graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer<cbuffer>();

            shaders = this.graphicsDevice.ShaderCollectionFactory.CreateShaderCollection(() =>
            {
                return new CheckerBoardShaders(this.graphicsDevice);
            });


            ResourceBindingTableBuilder builder = new ResourceBindingTableBuilder()
                        .AddConstantBufferEntry(0, 1, ResourceBindingStageFlags.Pixel);

            renderCommand = new SinglePassRenderCommand(this.graphicsDevice, builder, "Checkerboard");
            renderCommand.SetPipelineState(shaders.GetPipelineState());
            // The same buffer is reused for every Apply, so its native pointer is bound into the
            // builder's constant-buffer entry only once.
            renderCommand.ResourceTable.SetConstantBuffer(0, 0, constantBuffer.NativePointer);
            renderCommand.AddCallback(WriteData);

  
        }

        public Texture2dReadView Apply(Size2 outputSize, bool generateMips, Color4 color1, Color4 color2, Int32 x, Int32 y)
        {
            // The output format is fixed at 8-bit normalized RGBA here.
            renderCommand.SetOutputProperties(outputSize, generateMips, Format.R8G8B8A8_UNorm);



            c.color1 = color1;
            c.color2 = color2;
            c.x = x;
            c.y = y;


            graphicsDevice.CommandEncoder.PushBaseCommand(renderCommand);

            return renderCommand.ReadView;
        }


        private void WriteData(Direct3D11GraphicsContext graphicsContext)
        {
            // Passed by ref, so the current contents of c are read at callback time rather than
            // when Apply ran.
            graphicsContext.WriteConstantBuffer(constantBuffer, ref c);
        }

        public void Dispose()
        {
            graphicsDevice.ShaderCollectionFactory.Release(shaders);
            constantBuffer.Dispose();
            renderCommand.Dispose();
  
        }
    }
}
