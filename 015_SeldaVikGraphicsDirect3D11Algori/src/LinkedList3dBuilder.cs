/*
 * Builds per-cell linked lists of points over a cubic grid on the GPU in a single compute pass.
 * Apply writes the transform, grid size and point count into two constant buffers and fills the
 * cell offset buffer with -1. It grows the link buffer when there are more points than it can
 * hold, then dispatches one thread per point. The positions are the input and the link and offset
 * buffers are the outputs. LinkBuffer and OffsetBuffer expose the results to later passes.
 */
using System;
using SeldaVik.Core;
using SeldaVik.Core.Graphics;
using SharpDX;
namespace SeldaVik.Graphics.Direct3D11.Algorithms
{
    public class LinkedList3dBuilder:IDisposable
    {
        struct cbData
        {
            public Matrix Transform;
            public int GridCellSize;
        }

        LinkedListShaders shaders;
        int cellCount;
        Direct3D11GraphicsDevice graphicsDevice;
        /// <summary>
        /// Number of link elements the current link buffer holds. It starts at cellCount³ and only
        /// ever grows.
        /// </summary>
        int linkCapacity;

        StructuredBufferWriteView linkWriteBuffer;
        StructuredBufferWriteView offsetWriteBuffer;
        StructuredBufferReadView linkReadBuffer;
        StructuredBufferReadView offsetReadBuffer;
        /// <summary>
        /// Holds the point count for the compute shader in slot 1. It is 16 bytes because Direct3D
        /// 11 constant buffers are sized in multiples of 16.
        /// </summary>
        DefaultConstantBuffer countBuffer;
        DynamicConstantBuffer dataBuffer;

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
        /// Gets the link view.
        /// </summary>
        public StructuredBufferReadView LinkBuffer
        {
            get
            {
                return linkReadBuffer;
            }
        }

        /// <summary>
        /// Gets the offset view.
        /// </summary>
        public StructuredBufferReadView OffsetBuffer
        {
            get
            {
                return offsetReadBuffer;
            }
        }

        /// <summary>
        /// Creates a new point renderer.
        /// </summary>
        public LinkedList3dBuilder(Direct3D11GraphicsDevice graphicsDevice, LinkedListShaders shaders, int cellCount)
        {
            var actualCellCount = cellCount * cellCount * cellCount;

            this.cellCount = cellCount;
            this.shaders = shaders;
            this.graphicsDevice = graphicsDevice;
            linkCapacity = actualCellCount;

            countBuffer = graphicsDevice.ResourceFactory.CreateDefaultConstantBuffer(sizeof(int) * 4);
            dataBuffer = graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer<cbData>();


            // The link buffer starts with cellCount³ entries, not one per point. If elementCount is
            // larger than that, Apply grows it to hold one link per point.
            using (var linkStructBuffer = graphicsDevice.ResourceFactory.CreateWriteableStructuredBuffer(actualCellCount, sizeof(uint) * 2))
            {
                linkWriteBuffer = linkStructBuffer.AcquireWriteView(StructuredBufferWriteViewOption.Append);
                linkReadBuffer = linkStructBuffer.AcquireReadView();
            }

            // One 8-byte element per cell, taken with the Default option, unlike the link buffer's
            // Append view.
            using (var offsetStructBuffer = graphicsDevice.ResourceFactory.CreateWriteableStructuredBuffer(actualCellCount, sizeof(uint) * 2))
            {
                offsetWriteBuffer = offsetStructBuffer.AcquireWriteView(StructuredBufferWriteViewOption.Default);
                offsetReadBuffer = offsetStructBuffer.AcquireReadView();
            }
        }

        /// <summary>
        /// Applies the given transform and data and renders the extraction map.
        /// </summary>
        public void Apply(Direct3D11GraphicsContext graphicsContext, StructuredBufferReadView positionBuffer, Matrix transform, int elementCount)
        {
            var cb = new cbData()
            {
                Transform = Matrix.Transpose(transform),
                GridCellSize = cellCount
            };

            graphicsContext.WriteConstantBuffer(countBuffer, elementCount);
            graphicsContext.WriteConstantBuffer<cbData>(dataBuffer, ref cb);

            // Every offset is reset to -1 on each call, so no offset from a previous call
            // survives.
            graphicsContext.ClearWriteView(offsetWriteBuffer, -1);

            // The buffer is replaced rather than resized, and it never shrinks. With cellCount 32
            // the capacity starts at 32768. A call with 50000 points allocates a 50000-element
            // buffer, and a later call with 40000 reuses it. Views read earlier from LinkBuffer
            // refer to the old buffer.
            if (elementCount > linkCapacity)
            {
                SeldaVik.Core.Utilities.SafeDispose(ref linkWriteBuffer);
                SeldaVik.Core.Utilities.SafeDispose(ref linkReadBuffer);
                using (var linkStructBuffer = graphicsDevice.ResourceFactory.CreateWriteableStructuredBuffer(elementCount, sizeof(uint) * 2))
                {
                    linkWriteBuffer = linkStructBuffer.AcquireWriteView(StructuredBufferWriteViewOption.Append);
                    linkReadBuffer = linkStructBuffer.AcquireReadView();
                }
                linkCapacity = elementCount;
            }

            // All bindings go to the compute stage: data in slot 0, count in slot 1, positions in
            // read slot 0, and links and offsets in write slots 0 and 1.
            graphicsContext.ResourceBindings.AttachConstantBuffer(dataBuffer, 0, ResourceBindingStageFlags.Compute);
            graphicsContext.ResourceBindings.AttachConstantBuffer(countBuffer, 1, ResourceBindingStageFlags.Compute);

            graphicsContext.ResourceBindings.AttachBufferReadView(positionBuffer, 0, ResourceBindingStageFlags.Compute);
            graphicsContext.ResourceBindings.AttachBufferWriteViewCompute(linkWriteBuffer, 0, 0);
            graphicsContext.ResourceBindings.AttachBufferWriteViewCompute(offsetWriteBuffer, 1, 0);

            // One thread per point, in groups of 128.
            graphicsContext.DispatchX(elementCount, 128);

            // Unbinding the read slot and both write slots lets later passes bind these buffers as
            // shader inputs. Direct3D 11 does not allow that while they are still bound for
            // writing.
            graphicsContext.ResourceBindings.DetachResourceReadView(0, ResourceBindingStageFlags.Compute);
            graphicsContext.ResourceBindings.DetachWriteViewCompute(0);
            graphicsContext.ResourceBindings.DetachWriteViewCompute(1);
        }

        /// <summary>
        /// Disposes of the cached result.
        /// </summary>
        public void Dispose()
        {
            // Releases the views and constant buffers; the device and shaders belong to the
            // caller.
            SeldaVik.Core.Utilities.SafeDispose(ref linkWriteBuffer);
            SeldaVik.Core.Utilities.SafeDispose(ref linkReadBuffer);
            SeldaVik.Core.Utilities.SafeDispose(ref offsetWriteBuffer);
            SeldaVik.Core.Utilities.SafeDispose(ref offsetReadBuffer);
            SeldaVik.Core.Utilities.SafeDispose(ref countBuffer);
            SeldaVik.Core.Utilities.SafeDispose(ref dataBuffer);
        }
    }
}
