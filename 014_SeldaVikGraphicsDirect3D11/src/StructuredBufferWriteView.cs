namespace SeldaVik.Graphics.Direct3D11
{
    using SeldaVik.Core;
    using SharpDX;
    using SharpDX.Direct3D11;
    using SharpDX.DXGI;
    using System;
    using Buffer = SharpDX.Direct3D11.Buffer;

    /// <summary>
    /// A view on a structured buffer that can be bound an unordered resource
    /// It can be used to allow blocking read/write access or/and counter access
    /// </summary>
    public sealed class StructuredBufferWriteView : IDisposable
    {
        private ResourceTracker resourceTracker;
        private UnorderedAccessView view;
        private int elementCount;
        private int firstElement;
        private int stride;
        private StructuredBufferWriteViewOption viewOption;

        /// <summary>
        /// Gets the element count.
        /// </summary>
        /// <value>The element count.</value>
        public int ElementCount
        {
            get
            {
                return this.elementCount;
            }
        }

        /// <summary>
        /// Gets the stride.
        /// </summary>
        /// <value>The stride of the underlying type.</value>
        public int Stride
        {
            get
            {
                return this.stride;
            }
        }

        /// <summary>
        /// Gets the index of the first element.
        /// </summary>
        /// <value>The first element index.</value>
        public int FirstElement
        {
            get
            {
                return this.firstElement;
            }
        }

        /// <summary>
        /// Gets the view option.
        /// </summary>
        /// <value>The view option.</value>
        public StructuredBufferWriteViewOption ViewOption
        {
            get
            {
                return this.viewOption;
            }
        }

        /// <summary>
        /// Rejects buffers that cannot back a structured unordered access view, before any native
        /// view is created.
        /// </summary>
        private void Validate(Buffer buffer)
        {
            if (buffer == null)
            {
                throw new ArgumentNullException("buffer");
            }

            var description = buffer.Description;

            if (!description.OptionFlags.HasFlag(ResourceOptionFlags.BufferStructured))
            {
                throw new ArgumentException("buffer", "Buffer is not a structured buffer");
            }

            // Only buffers created with the UnorderedAccess binding, such as
            // WriteableStructuredBuffer, pass this check.
            if (!description.BindFlags.HasFlag(BindFlags.UnorderedAccess))
            {
                throw new ArgumentException("buffer", "Buffer does not have unordered view flag");
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="StructuredBufferWriteView" /> class.
        /// </summary>
        /// <param name="buffer">The structured buffer.</param>
        /// <param name="resourceTracker">The resource tracker.</param>
        /// <param name="viewOption">The view option.</param>
        public StructuredBufferWriteView(Buffer buffer, ResourceTracker resourceTracker, StructuredBufferWriteViewOption viewOption)
        {
            this.Validate(buffer);

            var bufferDescription = buffer.Description;
            this.firstElement = 0;
            // Whole buffer view: e.g. 4096 bytes with a 16 byte stride gives 256 elements starting
            // at 0.
            this.elementCount = bufferDescription.SizeInBytes / bufferDescription.StructureByteStride;
            this.viewOption = viewOption;
            this.stride = bufferDescription.StructureByteStride;

            var description = new UnorderedAccessViewDescription()
            {
                Format = Format.Unknown,
                Dimension = UnorderedAccessViewDimension.Buffer,

                Buffer = new UnorderedAccessViewDescription.BufferResource()
                {
                    ElementCount = this.elementCount,
                    FirstElement = this.firstElement,
                    Flags = viewOption.GetNativeViewFlags()
                }        
            };

            // Validation has already passed, so a rejected buffer leaves nothing registered.
            this.resourceTracker = resourceTracker;
            this.view = new UnorderedAccessView(buffer.Device, buffer, description);
            this.resourceTracker.RegisterView(this.view);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="StructuredBufferWriteView" /> class.
        /// </summary>
        /// <param name="buffer">The structured buffer.</param>
        /// <param name="resourceTracker">The resource tracker.</param>
        /// <param name="firstElement">The first element.</param>
        /// <param name="elementCount">The element count.</param>
        /// <param name="viewOption">The view option.</param>
        public StructuredBufferWriteView(Buffer buffer, ResourceTracker resourceTracker,
            int firstElement, int elementCount, StructuredBufferWriteViewOption viewOption)
        {
            this.Validate(buffer);
            
            // The range is taken unchecked and must lie within the buffer, in elements.
            this.elementCount = elementCount;
            this.firstElement = firstElement;
            this.viewOption = viewOption;
            // The stride is read from the buffer, so it always matches the buffer's element size.
            this.stride = buffer.Description.StructureByteStride;

            var description = new UnorderedAccessViewDescription()
            {
                Format = Format.Unknown,
                Dimension = UnorderedAccessViewDimension.Buffer,

                Buffer = new UnorderedAccessViewDescription.BufferResource()
                {
                    ElementCount = this.elementCount,
                    FirstElement = this.firstElement,
                    Flags = viewOption.GetNativeViewFlags()
                }
            };

            this.resourceTracker = resourceTracker;
            this.view = new UnorderedAccessView(buffer.Device, buffer, description);
            this.resourceTracker.RegisterView(this.view);
        }

        /// <summary>
        /// Gets the view.
        /// </summary>
        /// <value>The view.</value>
        public UnorderedAccessView View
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
            // The view is unregistered before release; the buffer itself belongs to its owner and
            // is not disposed here.
            this.resourceTracker.UnRegisterView(this.view);
            SeldaVik.Core.Utilities.SafeDispose(ref this.view);
        }
    }
}
