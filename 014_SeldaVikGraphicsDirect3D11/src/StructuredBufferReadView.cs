namespace SeldaVik.Graphics.Direct3D11
{
    using SeldaVik.Core;
    using SharpDX;
    using SharpDX.Direct3D;
    using SharpDX.Direct3D11;
    using SharpDX.DXGI;
    using System;
    using Buffer = SharpDX.Direct3D11.Buffer;

    /// <summary>
    /// A view on a structured buffer that can be bound to a processor input
    /// </summary>
    public sealed class StructuredBufferReadView : IDisposable
    {
        private ResourceTracker resourceTracker;
        private ShaderResourceView view;
        private Buffer parentBuffer;

        /// <summary>
        /// Rejects buffers that cannot back a structured shader resource view, before any native
        /// view is created.
        /// </summary>
        private void Validate(Buffer buffer)
        {
            if (buffer == null)
            {
                throw new ArgumentNullException("buffer");
            }

            var description = buffer.Description;

            // Without the structured flag the view could not use Format.Unknown with the element
            // stride.
            if (!description.OptionFlags.HasFlag(ResourceOptionFlags.BufferStructured))
            {
                throw new ArgumentException("buffer", "Buffer is not a structured buffer");
            }

            if (!description.BindFlags.HasFlag(BindFlags.ShaderResource))
            {
                throw new ArgumentException("buffer", "Buffer does not have shader resource flag");
            }
        }

        /// <summary>
        /// Gets the buffer encapsulated by this view.
        /// </summary>
        /// <value>
        /// The buffer.
        /// </value>
        public Buffer ParentBuffer
        {
            get
            {
                return this.parentBuffer;
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="StructuredBufferReadView" /> class.
        /// </summary>
        /// <param name="buffer">The structured buffer.</param>
        /// <param name="resourceTracker">the resource tracker to register this object in</param>
        public StructuredBufferReadView(Buffer buffer, ResourceTracker resourceTracker)
        {
            // Validation runs before the tracker is stored, so an invalid buffer leaves nothing
            // registered.
            this.Validate(buffer);
            this.resourceTracker = resourceTracker;
            // Without a description, the view spans the whole buffer.
            this.view = new ShaderResourceView(buffer.Device, buffer);
            // ResourceAs returns a separate reference to the buffer, which is why Dispose releases
            // parentBuffer as well as the view.
            this.parentBuffer = this.view.ResourceAs<Buffer>();
            this.resourceTracker.RegisterView(this.view);
        }

        /// <summary>
        /// Gets the element count
        /// </summary>
        /// <value>The number of elements in the buffer</value>
        public int ElementCount
        {
            get
            {
                // Reports the view's element count, which can be less than the buffer's when a
                // range was given.
                return this.view.Description.Buffer.ElementCount;
            }
        }

        /// <summary>
        /// Gets the Stride of the inner type
        /// </summary>
        /// <value>Size in bytes the stride of the underlying type</value>
        public int Stride
        {
            get
            {
                return this.parentBuffer.Description.StructureByteStride;
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="StructuredBufferReadView" /> class.
        /// </summary>
        /// <param name="buffer">The structured buffer.</param>
        /// <param name="resourceTracker">The resource tracker.</param>
        /// <param name="firstElememt">The first elememt.</param>
        /// <param name="elementCount">The element count.</param>
        public StructuredBufferReadView(Buffer buffer, ResourceTracker resourceTracker, int firstElememt, int elementCount)
        {
            this.Validate(buffer);

            // Format.Unknown is what a structured view takes; the element size comes from the
            // buffer stride.
            var description = new ShaderResourceViewDescription()
            {
                Format = Format.Unknown,
                Dimension = ShaderResourceViewDimension.Buffer,

                BufferEx = new ShaderResourceViewDescription.ExtendedBufferResource()
                {
                    ElementCount = elementCount,
                    FirstElement = firstElememt
                }
            };

            this.resourceTracker = resourceTracker;
            this.view = new ShaderResourceView(buffer.Device, buffer, description);
            this.parentBuffer = this.view.ResourceAs<Buffer>();
            this.resourceTracker.RegisterView(this.view);
        }

        /// <summary>
        /// Gets the view.
        /// </summary>
        /// <value>The view.</value>
        public ShaderResourceView View
        {
            get
            {
                return this.view;
            }
        }

        /// <summary>
        /// Disposes this instance.
        /// </summary>
        public void Dispose()
        {
            // The view is unregistered before it is released, then the reference taken by
            // ResourceAs is released.
            this.resourceTracker.UnRegisterView(this.view);
            SeldaVik.Core.Utilities.SafeDispose(ref this.view);
            SeldaVik.Core.Utilities.SafeDispose(ref this.parentBuffer);
        }
    }
}
