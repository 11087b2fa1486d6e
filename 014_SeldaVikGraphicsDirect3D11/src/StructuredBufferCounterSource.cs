namespace SeldaVik.Graphics.Direct3D11
{
    /// <summary>
    /// Class that allows copy from a count view to another writeable raw buffer
    /// </summary>
    public sealed class StructuredBufferCounterSource
    {
        /// <summary>
        /// Does not own the write view and does not dispose it; the view must outlive this object.
        /// </summary>
        private StructuredBufferWriteView writeView;
        
        /// <summary>
        /// Initializes a new instance of the <see cref="StructuredBufferCounterSource" /> class.
        /// </summary>
        /// <param name="writeView">the internal counter view</param>
        public StructuredBufferCounterSource(StructuredBufferWriteView writeView)
        {
            this.writeView = writeView;
        }

        /// <summary>
        /// Copies to.
        /// </summary>
        /// <param name="graphicsContext">The graphics context.</param>
        /// <param name="rawBuffer">The raw buffer.</param>
        /// <param name="offset">The offset.</param>
        public void CopyTo(Direct3D11GraphicsContext graphicsContext, WriteableRawBuffer rawBuffer, int offset)
        {
            // The count is copied on the GPU into rawBuffer at offset, in bytes, and is only
            // meaningful if the view was created with a counter option.
            graphicsContext.CopyStructureCount(this.writeView, rawBuffer, offset);
        }
    }
}
