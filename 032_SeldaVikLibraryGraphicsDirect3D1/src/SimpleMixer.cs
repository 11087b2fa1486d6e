/*
 * Blends two textures into an output texture the size of the first, picking a pipeline by blend
 * mode and alpha mode and passing opacity to the pixel shader. The public Apply handles missing
 * inputs and the optional swap, and recreates the render target when the size changes. It also
 * stores the blend settings in renderData, binds both inputs into the table, and pushes a command
 * whose task is the private Apply overload. That overload runs later on the graphics context.
 * renderData and the table are shared state, so the draw uses the values set last before the
 * command executes.
 */
using System;
using SeldaVik.Core.Attributes;
using SeldaVik.Core.Graphics;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Graphics.Direct3D11.Compositing;
using SeldaVik.Runtime;
using SeldaVik.Runtime.Attributes;
using SharpDX;
using SharpDX.Direct3D;
using static SeldaVik.Core.Utilities;


namespace SeldaVik.Library.Graphics.Direct3D11
{
    [ServiceImporter]
    public class SimpleMixer : IDisposable
    {
        // Internal use
        private struct RenderData
        {
            public ColorBlendMode blendMode;
            public AlphaFetchMode alphaMode;
            public float opacity;
        }

        private Direct3D11GraphicsDevice graphicsDevice;

        private SimpleBlendShaders blendShaders;
        /// <summary>
        /// Holds an identity matrix for the vertex stage; it is immutable, so the texture transform
        /// never changes.
        /// </summary>
        private ImmutableConstantBuffer textureTransformBuffer;
        /// <summary>
        /// Pixel-stage constant buffer, created for a Vector2, into which the opacity is written
        /// before each draw.
        /// </summary>
        private DynamicConstantBuffer constantBuffer;
        private Texture2dRenderView renderView;
        private Texture2dReadView readView;
        private FrameBufferView frameBuffer;

        private RenderData renderData;
        private const string CommandName = "SimpleMixer";
        private ResourceBindingTable table;

        public SimpleMixer(Direct3D11GraphicsDevice graphicsDevice)
        {
            if (graphicsDevice == null)
                throw new ArgumentNullException("graphicsDevice");
            this.graphicsDevice = graphicsDevice;
            textureTransformBuffer = this.graphicsDevice.ResourceFactory.CreateImmutableConstantBuffer(Matrix.Identity);
            constantBuffer = this.graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer<Vector2>();
            blendShaders = this.graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<SimpleBlendShaders>(0);

            // Entry 0 binds the two inputs at pixel slots 0 and 1. The transform buffer goes to
            // vertex slot 0, the opacity buffer to pixel slot 0, and a linear clamp sampler to
            // pixel slot 0. Buffer pointers are captured once here, so those buffers stay alive
            // until Dispose.
            table = new ResourceBindingTableBuilder()
                .AddShaderResourcesEntry(0, 2, ResourceBindingStageFlags.Pixel)
                .AddStaticConstantBufferEntry(textureTransformBuffer.NativePointer, 0, ResourceBindingStageFlags.Vertex)
                .AddStaticConstantBufferEntry(constantBuffer.NativePointer, 0, ResourceBindingStageFlags.Pixel)
                .AddStaticSamplerPreset(graphicsDevice, SamplerStatePreset.LinearClamp, 0, ResourceBindingStageFlags.Pixel)
                .Build();
        }

        private void Apply(Direct3D11GraphicsContext graphicsContext)
        {
            // A pipeline is looked up for each blend and alpha mode pair at draw time, so settings
            // changed before the command runs take effect.
            var pipeline = blendShaders.GetPipelineState(renderData.blendMode, renderData.alphaMode);

            graphicsContext.SetPipelineState(pipeline);

            graphicsContext.AttachNullLayout(PrimitiveTopology.TriangleList);
            graphicsContext.PushFrameBuffer(frameBuffer);

            // Opacity is uploaded just before the table is attached and the draw issued.
            graphicsContext.WriteConstantBuffer(constantBuffer, ref renderData.opacity);
            graphicsContext.ResourceBindings.AttachTable(ref table);

            graphicsContext.DrawPoints(3, 0);
            graphicsContext.ResourceBindings.DetachTable(ref table);
            graphicsContext.PopFrameBuffer();
        }

        [Metadata("flt.library.graphics.direct3d11.compositing.simplemixer",  "SimpleMixer", "Direct3D11", SubCategory = "Compositing", Author = "daldetro", Help = "")]
        [Operator(false)]
        [Content("Output", ContentAttributeType.Texture)]
        public Texture2dReadView Apply(Texture2dReadView input1, Texture2dReadView input2, 
            bool swapInputs, 
            ColorBlendMode blendMode = ColorBlendMode.Normal,
            AlphaFetchMode alphaMode = AlphaFetchMode.Previous,
            float opacity = 0.0f )
        {
            // No draw is queued when an input is missing: both missing gives null, one missing
            // passes the other through unchanged.
            if (input1 == null && input2 == null)
            {
                return null;
            }
            if (input1 == null)
            {
                return input2;
            }

            if (input2 == null)
            {
                return input1;
            }

            // Swapping happens before the size check, so the output takes the size of whichever
            // texture ends up first: input1 at 640x360 and input2 at 1280x720 with swap on gives
            // 1280x720.
            if (swapInputs)
            {
                SharpDX.Utilities.Swap(ref input1, ref input2);
            }

            // Both views are disposed and nulled so the block below creates a target of the new
            // size.
            if (renderView != null && input1.Size != renderView.Size)
            {
                renderView.Dispose();
                readView.Dispose();
                readView = null;
                renderView = null;
            }

            if (renderView == null)
            {
                // The target is released after its views are acquired; the views remain in fields
                // until a size change or Dispose.
                using (var target = RenderTarget2d.SingleMip(graphicsDevice, input1.Size, SharpDX.DXGI.Format.R8G8B8A8_UNorm, false))
                {
                    readView = target.AcquireReadView();
                    renderView = target.AcquireRenderView();
                    frameBuffer = new FrameBufferView(renderView);
                }
            }
            // Stored now but only read when the queued command executes.
            renderData.alphaMode = alphaMode;
            renderData.blendMode = blendMode;
            renderData.opacity = opacity;

            table.SetShaderResource(0, 0, input1.View.NativePointer);
            table.SetShaderResource(0, 1, input2.View.NativePointer);

            var command = new GraphicsCommand()
                {
                    Id = Guid.Empty,
                    Name = CommandName,
                    Task = Apply
                };

            graphicsDevice.CommandEncoder.PushCommand(ref command);

            // The returned view holds the blended image only once the pushed command has executed.
            return readView;
        }

        /// <summary>
        /// Releases the views, both constant buffers and the shader collection; the graphics device
        /// is not disposed here.
        /// </summary>
        public void Dispose()
        {
            SafeDispose(ref renderView);
            SafeDispose(ref readView);
            SafeDispose(ref constantBuffer);
            SafeDispose(ref textureTransformBuffer);
            graphicsDevice.ShaderCollectionFactory.Release(blendShaders);
        }
    }
}
