/*
 * Bins points into a cubic grid and builds a histopyramid over it on the GPU. Apply draws the
 * points into mip 0 of a count volume, then reduces that volume mip by mip with the Count compute
 * shader. It then walks back from the coarsest mip with the Offsets shader, filling an offset
 * volume one mip at a time. Finally it draws the points again with the WriteIndices pipeline,
 * which reads the finest offset mip and writes through two structured buffer views bound to the
 * output merger. The constructor creates every GPU resource once, and each Apply call reuses them.
 */
using System;
using SeldaVik.Core;
using SeldaVik.Core.Graphics;
using SharpDX;
using SharpDX.Direct3D11;
using SharpDX.DXGI;
namespace SeldaVik.Graphics.Direct3D11.Algorithms
{
    public class HistoPyramid3dBuilder : IDisposable
    {
        struct cbData
        {
            public Matrix Transform;
            public int GridCellSize;
        }

        /// <summary>
        /// Threads per axis of each compute group, so one group covers 4×4×4 = 64 cells.
        /// </summary>
        const int GroupSize = 4;
        HistoPyramidShaders shaders;
        /// <summary>
        /// Grid edge length per axis. The volumes and structured buffers hold its cube, so 64 gives
        /// 262144 cells.
        /// </summary>
        int cellCount;

        DynamicConstantBuffer dataBuffer;
        RenderTarget3d countVolume;
        RenderTarget3d offsetVolume;

        Texture3dRenderView CountTextureRenderView;
        FrameBufferView writeCountFrameBufffer;
        RenderState renderState;
        /// <summary>
        /// Per-mip views: index 0 is the full-resolution mip and each later index is the next
        /// smaller one. Both loops in Apply depend on this order.
        /// </summary>
        Texture3dReadView[] OffsetTexturesMipReadViews;
        Texture3dReadView[] CountTexturesMipReadViews;
        Texture3dUnorderedView[] OffsetTexturesMipWriteViews;
        Texture3dUnorderedView[] CountTexturesMipWriteViews;

        StructuredBufferWriteView countWriteBuffer;
        StructuredBufferWriteView offsetWriteBuffer;
        StructuredBufferReadView countReadBuffer;
        StructuredBufferReadView offsetReadBuffer;

        /// <summary>
        /// Gets the total number of cells in the table.
        /// </summary>
        public int CellCount
        {
            get
            {
                return cellCount;
            }
        }

        /// <summary>
        /// Creates a new point renderer.
        /// </summary>
        public HistoPyramid3dBuilder(Direct3D11GraphicsDevice graphicsDevice, HistoPyramidShaders shaders, int cellCount)
        {
            var actualCellCount = cellCount * cellCount * cellCount;

            this.cellCount = cellCount;
            this.shaders = shaders;

            dataBuffer = graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer<cbData>();

            // Both volumes are cellCount on each axis, with a mip chain and one 32-bit unsigned
            // integer per cell. The count volume is rendered into at mip 0; the offset volume is
            // only written by compute.
            countVolume = graphicsDevice.ResourceFactory.CreateVolumeRenderTargetWithMips(new Size2(cellCount, cellCount), cellCount, Format.R32_UInt, true);
            offsetVolume = graphicsDevice.ResourceFactory.CreateVolumeRenderTargetWithMips(new Size2(cellCount, cellCount), cellCount, Format.R32_UInt, true);

            //create
            CountTextureRenderView = countVolume.AcquireMipRenderView(0);
            // Read and write views are taken for every mip of both volumes, so each compute pass
            // can read one mip while writing another.
            OffsetTexturesMipReadViews = offsetVolume.GetIndividualMipReadViews();
            CountTexturesMipReadViews = countVolume.GetIndividualMipReadViews();

            OffsetTexturesMipWriteViews = offsetVolume.GetIndividualMipWriteViews();
            CountTexturesMipWriteViews = countVolume.GetIndividualMipWriteViews();

            // Each structured buffer holds cellCount³ elements of two uints (8 bytes). Only the
            // views are kept; the buffer object is disposed when the using block ends.
            using (var countStructBuffer = graphicsDevice.ResourceFactory.CreateWriteableStructuredBuffer(actualCellCount, sizeof(uint) * 2))
            {
                countWriteBuffer = countStructBuffer.AcquireWriteView(StructuredBufferWriteViewOption.Append);
                countReadBuffer = countStructBuffer.AcquireReadView();
            }

            using (var offsetStructBuffer = graphicsDevice.ResourceFactory.CreateWriteableStructuredBuffer(actualCellCount, sizeof(uint) * 2))
            {
                offsetWriteBuffer = offsetStructBuffer.AcquireWriteView(StructuredBufferWriteViewOption.Default);
                offsetReadBuffer = offsetStructBuffer.AcquireReadView();
            }

            writeCountFrameBufffer = new FrameBufferView(CountTextureRenderView);
            renderState = graphicsDevice.RenderStates.Combined.GetState(SeldaVik.Core.Graphics.RenderStatePreset.AddAll);
        }

        /// <summary>
        /// Applies the given transform and data and renders the extraction map.
        /// </summary>
        public void Apply(Direct3D11GraphicsContext graphicsContext, StructuredBufferReadView positionBuffer, Matrix transform, int elementCount)
        {
            // The matrix is transposed so that HLSL, which packs constant-buffer matrices
            // column-major by default, reads it as given.
            var cb = new cbData()
            {
                Transform = Matrix.Transpose(transform),
                GridCellSize = cellCount
            };

            // Mip 0 is cleared to zero on every call, so counts from a previous Apply do not carry
            // over.
            graphicsContext.ClearRenderTarget(CountTextureRenderView, Color4.Black);

            graphicsContext.WriteConstantBuffer<cbData>(dataBuffer, ref cb);
            graphicsContext.ResourceBindings.AttachConstantBuffer(dataBuffer, 0, ResourceBindingStageFlags.Vertex | ResourceBindingStageFlags.Pixel);
            graphicsContext.ResourceBindings.AttachBufferReadView(positionBuffer, 0, ResourceBindingStageFlags.Vertex | ResourceBindingStageFlags.Pixel);

            // The frame buffer and the AddAll state are pushed only for this draw and popped right
            // after it.
            graphicsContext.PushFrameBuffer(writeCountFrameBufffer);
            graphicsContext.PushState(renderState);
            graphicsContext.SetPipelineState(shaders.RenderPointsPipeline());
            graphicsContext.DrawPoints(elementCount, 0);
            graphicsContext.PopFrameBuffer();
            graphicsContext.PopState();

            int level = cellCount;

            graphicsContext.SetComputeState(shaders.Count());
            // Each pass reads mip i-1 and writes mip i, with level giving the target edge length.
            // With cellCount 64 and seven mip views, the passes write edges 32, 16, 8, 4, 2 and 1.
            for (int i = 1; i < CountTexturesMipReadViews.Length; i++)
            {
                level /= 2;

                var readView = CountTexturesMipReadViews[i - 1];
                var writeView = CountTexturesMipWriteViews[i];

                graphicsContext.ResourceBindings.AttachComputeTextureWriteView(writeView, 0);
                graphicsContext.ResourceBindings.AttachTextureReadView(readView, 0, ResourceBindingStageFlags.Compute);
                graphicsContext.DispatchXYZ(new Int3(level), new Int3(GroupSize));
            }

            graphicsContext.SetComputeState(shaders.Offsets());
            // With N mip views, pass i reads the counts at mip N-1-i and the offsets one mip
            // coarser, and writes offsets at mip N-1-i. In the 64 example the passes write mips 5
            // down to 0 at edges 2 through 64, so mip 0 is written last.
            for (int i = 1; i < CountTexturesMipReadViews.Length; i++)
            {
                level *= 2;

                int index = CountTexturesMipReadViews.Length - i - 1;
                var readView = CountTexturesMipReadViews[index];
                var readView2 = OffsetTexturesMipReadViews[index + 1];
                var writeView = OffsetTexturesMipWriteViews[index];

                graphicsContext.ResourceBindings.AttachComputeTextureWriteView(writeView, 0);
                graphicsContext.ResourceBindings.AttachTextureReadView(readView, 0, ResourceBindingStageFlags.Compute);
                graphicsContext.ResourceBindings.AttachTextureReadView(readView2, 1, ResourceBindingStageFlags.Compute);
                graphicsContext.DispatchXYZ(new Int3(level), new Int3(GroupSize));
            }

            //clear
            graphicsContext.ClearWriteView(countWriteBuffer, 0);

            // The scatter draw uses the index writing pipeline, plus the finest offset volume in
            // vertex slot 1.
            graphicsContext.SetPipelineState(shaders.WriteIndices());
            graphicsContext.ResourceBindings.AttachTextureReadView(OffsetTexturesMipReadViews[0], 1, ResourceBindingStageFlags.Vertex);
            // The append view at slot 0 was cleared to zero just above, so each Apply starts it
            // afresh. The offset buffer at slot 1 is a plain view.
            graphicsContext.ResourceBindings.AttachBufferWriteViewToOutputMerger(countWriteBuffer, 0, 0);
            graphicsContext.ResourceBindings.AttachBufferWriteViewToOutputMerger(offsetWriteBuffer, 1, 0);

            graphicsContext.DrawPoints(elementCount, 0);
            // Frees compute read slots 0 and 1, where the count and offset passes bound their mip
            // views.
            graphicsContext.ResourceBindings.DetachResourceReadViews(0, 2, ResourceBindingStageFlags.Compute);
            // Re-applies the frame buffer now on top of the stack, which is the caller's again
            // after the pop above.
            graphicsContext.ApplyCurrentFrameBuffer();
        }

        /// <summary>
        /// Disposes of the cached result.
        /// </summary>
        public void Dispose()
        {
            // Releases everything the constructor created. The shaders and render state are not
            // released here; they came from the caller and the device.
            SeldaVik.Core.Utilities.SafeDispose(ref dataBuffer);
            SeldaVik.Core.Utilities.SafeDispose(ref countVolume);
            SeldaVik.Core.Utilities.SafeDispose(ref offsetVolume);
            SeldaVik.Core.Utilities.SafeDispose(ref CountTextureRenderView);

            SeldaVik.Core.Utilities.SafeDisposeAll(CountTexturesMipReadViews);
            SeldaVik.Core.Utilities.SafeDisposeAll(OffsetTexturesMipReadViews);

            SeldaVik.Core.Utilities.SafeDisposeAll(CountTexturesMipWriteViews);
            SeldaVik.Core.Utilities.SafeDisposeAll(OffsetTexturesMipWriteViews);

            SeldaVik.Core.Utilities.SafeDispose(ref countWriteBuffer);
            SeldaVik.Core.Utilities.SafeDispose(ref countReadBuffer);
            SeldaVik.Core.Utilities.SafeDispose(ref offsetWriteBuffer);
            SeldaVik.Core.Utilities.SafeDispose(ref offsetReadBuffer);
        }
    }
}
