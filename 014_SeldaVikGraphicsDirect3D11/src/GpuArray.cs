namespace SeldaVik.Graphics.Direct3D11
{
    using SeldaVik.Core;

    /// <summary>
    /// Owns one writeable structured buffer sized to MaxElementCount together with a read view and
    /// a write view on all of it, and knows how to report its element count to a raw buffer.
    /// </summary>
    public class GpuArray<T> : System.IDisposable
        where T : struct
    {
        /// <summary>
        /// The description
        /// </summary>
        private GpuArrayDescription description;

        /// <summary>
        /// The buffer
        /// </summary>
        private WriteableStructuredBuffer buffer;

        /// <summary>
        /// The read view
        /// </summary>
        private StructuredBufferReadView readView;

        /// <summary>
        /// The write view
        /// </summary>
        private StructuredBufferWriteView writeView;

        /// <summary>
        /// Gets the read view.
        /// </summary>
        /// <value>The read view.</value>
        public StructuredBufferReadView ReadView
        {
            get
            {
                return this.readView;
            }
        }

        /// <summary>
        /// Gets the write view.
        /// </summary>
        /// <value>The write view.</value>
        public StructuredBufferWriteView WriteView
        {
            get
            {
                return this.writeView;
            }
        }

        /// <summary>
        /// Gets the description.
        /// </summary>
        /// <value>The description.</value>
        public GpuArrayDescription Description
        {
            get
            {
                return this.description;
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="GpuArray{T}"/> class.
        /// </summary>
        /// <param name="graphiceDevice">The graphics device.</param>
        /// <param name="description">The description.</param>
        public GpuArray(Direct3D11GraphicsDevice graphiceDevice, GpuArrayDescription description)
        {
            this.description = description;
            // Capacity is always MaxElementCount; ElementCount is only used as the reported count
            // for FixedValue counters.
            this.buffer = graphiceDevice.ResourceFactory.CreateWriteableStructuredBuffer<T>(description.MaxElementCount);
            // Both views cover the whole buffer and are created once here, so the same views are
            // handed out for the lifetime of the array.
            this.readView = this.buffer.AcquireReadView();
            this.writeView = this.buffer.AcquireWriteView(description.WriteViewOption);
        }

        /// <summary>
        /// Copies the counter.
        /// </summary>
        /// <param name="graphicsContext">The graphics context.</param>
        /// <param name="destBuffer">The dest buffer.</param>
        /// <param name="location">The location.</param>
        public void CopyCounter(Direct3D11GraphicsContext graphicsContext, WriteableRawBuffer destBuffer, int location)
        {
            // The three kinds are checked separately; a kind that matches none of them writes
            // nothing.
            if (this.description.CounterKind == GpuArrayCounterKind.ElementCount)
            {
                // With no counter the full capacity is reported, so readers treat every slot as
                // valid.
                graphicsContext.Write(destBuffer, ref this.description.MaxElementCount, location);
            }

            if (this.description.CounterKind == GpuArrayCounterKind.FixedValue)
            {
                // A fixed count writes the description value as is, with no check that it fits
                // within MaxElementCount.
                graphicsContext.Write(destBuffer, ref this.description.ElementCount, location);
            }

            if (this.description.CounterKind == GpuArrayCounterKind.Uav)
            {
                // For a counter view the count held by the GPU is copied, so the value is only
                // known on the GPU side.
                graphicsContext.CopyStructureCount(this.writeView, destBuffer, location);
            }
        }

        /// <summary>
        /// Disposes this instance.
        /// </summary>
        public void Dispose()
        {
            // The buffer is released before the views made on it.
            Utilities.SafeDispose(ref this.buffer);
            Utilities.SafeDispose(ref this.readView);
            Utilities.SafeDispose(ref this.writeView);
        }
    }
}
