/*
 * Merges two scene textures into a new texture the size of the first, with two optional depth
 * textures as extra inputs, using one full-screen draw. Apply returns early when an input is
 * missing, and recreates the render target when the size changes. It then fills the four
 * pixel-stage slots of the binding table and pushes a command whose task is Process. Process runs
 * later on the graphics context and reads the table, pipeline and frame buffer fields. It
 * therefore uses whatever Apply set last before the command executed.
 */
using System;
using SeldaVik.Core.Attributes;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Graphics.Direct3D11.Compositing;
using SeldaVik.Runtime;
using SeldaVik.Runtime.Attributes;
using SharpDX;
using SharpDX.DXGI;
using static SeldaVik.Core.Utilities;

namespace SeldaVik.Library.Graphics.Direct3D11
{
    [ServiceImporter]
    public class CombineScenes : IDisposable
    {
        // Internal use

        private Direct3D11GraphicsDevice graphicsDevice;
        /// <summary>
        /// Binding table that Apply fills and Process attaches; its only shader-view entry is
        /// configured in the constructor.
        /// </summary>
        private ResourceBindingTable table = new ResourceBindingTable(1, 0, 0, 0);

        private CombineSceneShaders shaders;
        private Texture2dRenderView renderView;
        private Texture2dReadView readView;

        private FrameBufferView frameBuffer;

        public CombineScenes(Direct3D11GraphicsDevice graphicsDevice)
        {
            if (graphicsDevice == null)
                throw new ArgumentNullException("graphicsDevice");
            this.graphicsDevice = graphicsDevice;
            shaders = this.graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<CombineSceneShaders>(0);

            // Entry 0 covers four shader views from slot 0 for the pixel stage: scene 1, scene 2,
            // depth 1, depth 2, matching the SetShaderResource calls in Apply.
            table.InitShaderView(0, 0, 4, ResourceBindingStageFlags.Pixel);
        }

        private void Process(Direct3D11GraphicsContext graphicsContext)
        {
            var pipeline = shaders.GetPipeline;

            graphicsContext.SetPipelineState(pipeline);
            // No vertex buffer is bound; the draw below issues three vertices with this null
            // layout.
            graphicsContext.AttachNullLayout(SharpDX.Direct3D.PrimitiveTopology.TriangleList);
            graphicsContext.PushFrameBuffer(frameBuffer);

            // The table is attached only around the draw and detached before the frame buffer is
            // popped, so the bindings and target do not leak into later commands.
            graphicsContext.ResourceBindings.AttachTable(ref table);

            graphicsContext.DrawPoints(3, 0);
            graphicsContext.ResourceBindings.DetachTable(ref table);
            graphicsContext.PopFrameBuffer();
        }

        [Metadata("flt.library.graphics.direct3d11.compositing.combinescenes", "CombineScenes", "Direct3D11", SubCategory = "Compositing", Author = "daldetro", Help = "")]
        [Operator(false)]
        [Content("Output", ContentAttributeType.Texture)]
        public Texture2dReadView Apply(Texture2dReadView input1, Texture2dReadView input2, Texture2dReadView depth1, Texture2dReadView depth2)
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

            // Output size follows input1 only; when it changes, both views are released so the
            // block below builds a target of the new size.
            if (renderView != null && input1.Size != renderView.Size)
            {
                SafeDispose(ref renderView);
                SafeDispose(ref readView);
            }

            if (renderView == null)
            {
                // The target object is released at the end of the using block, while the acquired
                // read and render views stay in fields until the size changes or Dispose runs.
                using (var target = RenderTarget2d.SingleMip(graphicsDevice, input1.Size, SharpDX.DXGI.Format.R8G8B8A8_UNorm, false))
                {
                    readView = target.AcquireReadView();
                    renderView = target.AcquireRenderView();
                    frameBuffer = new FrameBufferView(renderView);
                }
            }
            // A missing depth input binds an empty view in its slot.
            table.SetShaderResource(0, 0, input1.View.NativePointer);
            table.SetShaderResource(0, 1, input2.View.NativePointer);
            table.SetShaderResource(0, 2, depth1 != null ? depth1.View.NativePointer : IntPtr.Zero);
            table.SetShaderResource(0, 3, depth2 != null ? depth2.View.NativePointer : IntPtr.Zero);

            // The command only records Process as its task; drawing happens when the encoder
            // executes it, not here.
            var command = new GraphicsCommand()
            {
                Id = Guid.Empty,
                Name = "Combine Scenes",
                Task = Process
            };

            graphicsDevice.CommandEncoder.PushCommand(ref command);
            // The returned view holds the combined image only once the pushed command has
            // executed.
            return readView;
        }


        /// <summary>
        /// Releases the views and the shader collection; the graphics device is not disposed here.
        /// </summary>
        public void Dispose()
        {
            SafeDispose(ref renderView);
            SafeDispose(ref readView);
            graphicsDevice.ShaderCollectionFactory.Release(shaders);
        }
    }
}
