namespace SeldaVik.Graphics.Direct3D11
{
    /// <summary>
    /// Useful methods to acquire views on buffers
    /// </summary>
    public static class StructuredBufferExtensionMethods
    {
        /// <summary>
        /// Acquires the read view.
        /// </summary>
        /// <param name="structuredBuffer">The structured buffer.</param>
        /// <returns>A new instance of <see cref="StructuredBufferReadView"/>.</returns>
        public static StructuredBufferReadView AcquireReadView(this DynamicStructuredBuffer structuredBuffer)
        {
            // Each call creates a new view registered with the buffer's tracker, and the caller
            // owns and must dispose it.
            return new StructuredBufferReadView(structuredBuffer, structuredBuffer.ResourceTracker);
        }

        /// <summary>
        /// Acquires the read view.
        /// </summary>
        /// <param name="firstElement">Index of the first element in buffer view.</param>
        /// <param name="elementCount">The element count in buffer view.</param>
        /// <param name="structuredBuffer">The structured buffer.</param>
        /// <returns>A new instance of <see cref="StructuredBufferReadView"/>.</returns>
        public static StructuredBufferReadView AcquireReadView(this DynamicStructuredBuffer structuredBuffer, int firstElement, int elementCount)
        {
            // firstElement and elementCount are passed through unchecked, so the range must lie
            // within the buffer.
            return new StructuredBufferReadView(structuredBuffer, structuredBuffer.ResourceTracker, firstElement, elementCount);
        }

        /// <summary>
        /// Acquires the read view.
        /// </summary>
        /// <param name="structuredBuffer">The structured buffer.</param>
        /// <returns>A new instance of <see cref="StructuredBufferReadView"/>.</returns>
        public static StructuredBufferReadView AcquireReadView(this DefaultStructuredBuffer structuredBuffer)
        {
            // The implicit conversion to Buffer supplies the native buffer; the view covers the
            // whole buffer.
            return new StructuredBufferReadView(structuredBuffer, structuredBuffer.ResourceTracker);
        }

        /// <summary>
        /// Acquires the read view.
        /// </summary>
        /// <param name="structuredBuffer">The structured buffer.</param>
        /// <returns>A new instance of <see cref="StructuredBufferReadView"/>.</returns>
        public static StructuredBufferReadView AcquireReadView(this ImmutableStructuredBuffer structuredBuffer)
        {
            // Immutable buffers can only be read, so only read views are offered for them.
            return new StructuredBufferReadView(structuredBuffer, structuredBuffer.ResourceTracker);
        }

        /// <summary>
        /// Acquires the read view.
        /// </summary>
        /// <param name="firstElement">Index of the first element in buffer view.</param>
        /// <param name="elementCount">The element count in buffer view.</param>
        /// <param name="structuredBuffer">The structured buffer.</param>
        /// <returns>A new instance of <see cref="StructuredBufferReadView"/>.</returns>
        public static StructuredBufferReadView AcquireReadView(this ImmutableStructuredBuffer structuredBuffer, int firstElement, int elementCount)
        {
            // firstElement and elementCount are passed through unchecked, so the range must lie
            // within the buffer.
            return new StructuredBufferReadView(structuredBuffer, structuredBuffer.ResourceTracker, firstElement, elementCount);
        }

        /// <summary>
        /// Acquires a read-only view of the <see cref="WriteableStructuredBuffer"/>
        /// </summary>
        /// <param name="structuredBuffer">The structured buffer.</param>
        /// <returns>A new instance of <see cref="StructuredBufferReadView"/>.</returns>
        public static StructuredBufferReadView AcquireReadView(this WriteableStructuredBuffer structuredBuffer)
        {
            // This buffer has both shader resource and unordered access bindings, so read and
            // write views can coexist on it.
            return new StructuredBufferReadView(structuredBuffer, structuredBuffer.ResourceTracker);
        }

        /// <summary>
        /// Acquires a read-only view of the <see cref="WriteableStructuredBuffer"/>
        /// </summary>
        /// <param name="structuredBuffer">The structured buffer.</param>
        /// <param name="firstElement">Index of the first element in buffer view.</param>
        /// <param name="elementCount">The element count in buffer view.</param>
        /// <returns>A new instance of <see cref="StructuredBufferReadView"/>.</returns>
        public static StructuredBufferReadView AcquireReadView(this WriteableStructuredBuffer structuredBuffer, int firstElement, int elementCount)
        {
            // firstElement and elementCount are passed through unchecked, so the range must lie
            // within the buffer.
            return new StructuredBufferReadView(structuredBuffer, structuredBuffer.ResourceTracker, firstElement, elementCount);
        }

        /// <summary>
        /// Acquires a read-write view of the <see cref="WriteableStructuredBuffer"/> 
        /// </summary>
        /// <param name="structuredBuffer">The structured buffer.</param>
        /// <param name="viewOption">The view option.</param>
        /// <returns>A new instance of <see cref="StructuredBufferWriteView"/></returns>
        public static StructuredBufferWriteView AcquireWriteView(this WriteableStructuredBuffer structuredBuffer, StructuredBufferWriteViewOption viewOption)
        {
            // The view option decides the native flags of the unordered access view, such as
            // counter or append behaviour.
            return new StructuredBufferWriteView(structuredBuffer, structuredBuffer.ResourceTracker, viewOption);
        }

        /// <summary>
        /// Acquires a read-write view of the <see cref="WriteableStructuredBuffer" />
        /// </summary>
        /// <param name="structuredBuffer">The structured buffer.</param>
        /// <param name="firstElement">Index of the first element in buffer view.</param>
        /// <param name="elementCount">The element count in buffer view.</param>
        /// <param name="viewOption">The view option.</param>
        /// <returns>A new instance of <see cref="StructuredBufferWriteView" /></returns>
        public static StructuredBufferWriteView AcquireWriteView(this WriteableStructuredBuffer structuredBuffer, int firstElement, int elementCount, StructuredBufferWriteViewOption viewOption)
        {
            // The range and option are passed through unchecked; the write view records them for
            // later queries.
            return new StructuredBufferWriteView(structuredBuffer, structuredBuffer.ResourceTracker, firstElement, elementCount, viewOption);
        }
    }
}
