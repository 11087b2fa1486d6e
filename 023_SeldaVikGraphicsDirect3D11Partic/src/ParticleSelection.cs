/*
 * Keeps a GPU list of selected particle indices plus a 32-byte raw argument buffer that turns the
 * list's count into indirect dispatch and draw arguments. A compute pass appends indices through
 * the view bound by AttachForWrite. UpdateSelectionData then copies the list's structure count
 * into the argument buffer and runs a one-group compute shader over that buffer. DispatchAll and
 * DrawPoints read their arguments from it, and AttachForRead exposes both the indices and the
 * arguments to vertex shaders.
 */
using SeldaVik.Graphics.Direct3D11.Algorithms;
using SharpDX;
using SharpDX.Direct3D11;
using System;

namespace SeldaVik.Graphics.Direct3D11.Particles
{
    public class ParticleSelection : IDisposable
    {
        /// <summary>
        /// These are byte offsets into the argument buffer. The count sits at 0, three dispatch
        /// group counts start at 4, and four draw-instanced values start at 16, ending exactly at
        /// ArgumentBufferSize (32).
        /// </summary>
        private const int CountLocation = 0;
        private const int DispatchLocation = 4;
        private const int VertexDrawLocation = 16;
        private const int ArgumentBufferSize = 32;


        private readonly SelectionDispatchShaders dispatchShaders;

        private StructuredBufferWriteView writeIndexView;
        private StructuredBufferReadView readIndexView;

        private RawBufferReadView readCounterView;
        private WriteableRawBuffer rawCounterBuffer;
        private RawBufferWriteView writeCounterView;

        public StructuredBufferReadView ReadIndexView => readIndexView;


        public ParticleSelection(Direct3D11GraphicsDevice graphicsdevice, SelectionDispatchShaders dispatchShaders, int maxElementCount, bool preferCounter)
        {
            // Both views are acquired inside the block, before the local buffer reference is
            // disposed at its end. The class keeps only the views.
            using (WriteableStructuredBuffer indexBuffer = graphicsdevice.ResourceFactory.CreateWriteableStructuredBuffer<int>(maxElementCount))
            {
                readIndexView = indexBuffer.AcquireReadView();
                // The chosen option decides the kind of hidden counter on the index view.
                // CopyStructureCount later reads that counter.
                writeIndexView = indexBuffer.AcquireWriteView(preferCounter ? StructuredBufferWriteViewOption.Counter : StructuredBufferWriteViewOption.Append);
            } 

            rawCounterBuffer = graphicsdevice.ResourceFactory.CreateWriteableRawBuffer(ArgumentBufferSize, new RawBufferBinding(RawBufferReadFlags.ShaderView, RawBufferWriteMode.UnorderedView), null);
            readCounterView = rawCounterBuffer.AcquireReadView();
            writeCounterView = rawCounterBuffer.AcquireWriteView();

            this.dispatchShaders = dispatchShaders;
        }

        public void DispatchAll(Direct3D11GraphicsContext graphicsContext)
        {
            graphicsContext.DispatchIndirect(rawCounterBuffer, DispatchLocation);
        }

        public void DrawPoints(Direct3D11GraphicsContext graphicsContext)
        {
            graphicsContext.DrawInstancedIndirect(rawCounterBuffer, VertexDrawLocation);
        }

        public void UpdateSelectionData(Direct3D11GraphicsContext graphicsContext)
        {
            // The count is copied to offset 0 first. A single thread group of the
            // BuildDispatchAguments shader then runs with the argument buffer bound at compute
            // slot 0. The slot is cleared again before the buffer is used for indirect calls.
            graphicsContext.CopyStructureCount(writeIndexView, rawCounterBuffer, CountLocation);
            graphicsContext.SetComputeState(dispatchShaders.BuildDispatchAguments);
            graphicsContext.ResourceBindings.AttachBufferWriteViewCompute(writeCounterView, 0);
            graphicsContext.DispatchX(1, 1);
            graphicsContext.ResourceBindings.DetachWriteViewCompute(0);
        }

        public void AttachForWrite(Direct3D11GraphicsContext graphicsContext)
        {
            // Binds the index list at compute slot 7. DetahForWrite clears that same slot.
            graphicsContext.ResourceBindings.AttachBufferWriteViewCompute(writeIndexView, 7, 0);
        }

        public void DetahForWrite(Direct3D11GraphicsContext graphicsContext)
        {
            graphicsContext.ResourceBindings.DetachComputeResourceWriteView(7);
        }

        public void AttachForRead(Direct3D11GraphicsContext graphicsContext)
        {
            // Vertex shaders read the indices from register 114 and the argument buffer from
            // register 113. DetachForRead clears both registers.
            graphicsContext.ResourceBindings.AttachBufferReadView(readIndexView, 114, ResourceBindingStageFlags.Vertex);
            graphicsContext.ResourceBindings.AttachBufferReadView(readCounterView, 113, ResourceBindingStageFlags.Vertex);
        }

        public void DetachForRead(Direct3D11GraphicsContext graphicsContext)
        {
            graphicsContext.ResourceBindings.DetachResourceReadView(114, ResourceBindingStageFlags.Vertex);
            graphicsContext.ResourceBindings.DetachResourceReadView(113, ResourceBindingStageFlags.Vertex);
        }

        public void Dispose()
        {
            // Each index view and counter view is released, and the argument buffer is disposed
            // between its two views.
            writeIndexView.Dispose();
            readIndexView.Dispose();

            readCounterView.Dispose();
            rawCounterBuffer.Dispose();
            writeCounterView.Dispose();
        }
    }
}
