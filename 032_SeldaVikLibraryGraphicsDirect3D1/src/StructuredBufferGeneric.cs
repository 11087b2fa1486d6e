/*
 * Uploads a Spread<T> to a structured buffer in one of three modes and returns its read view.
 * Immutable mode builds a fresh buffer on every call. Default and Dynamic modes create a buffer
 * once and rewrite its contents on later calls. Those buffers are rebuilt only when the mode or
 * the element count changes. All resources are released together by Dispose.
 */
using System;
using SeldaVik.Core.Collections;
using SeldaVik.Runtime.Attributes;
using SeldaVik.Graphics.Direct3D11;

namespace SeldaVik.Library.Graphics.Direct3D11
{
    [ServiceImporter]
    public class StructuredBufferGeneric : IDisposable
    {
        /// <summary>
        /// Selects how Create allocates and refreshes the buffer.
        /// </summary>
        public enum BufferMode
        {
            Immutable = 0,
            Default = 1,
            Dynamic = 2
        }

        private Direct3D11GraphicsDevice graphicsDevice;
        /// <summary>
        /// Starts at Immutable (0), the mode used by the previous call.
        /// </summary>
        private BufferMode bufferMode;

        /// <summary>
        /// The view of whichever buffer is current. In Default or Dynamic mode it belongs to the
        /// held buffer.
        /// </summary>
        private StructuredBufferReadView readView;
        private DynamicStructuredBuffer dynamicBuffer;
        private DefaultStructuredBuffer defaultBuffer;

        public StructuredBufferGeneric(Direct3D11GraphicsDevice graphicsDevice)
        {
            if (graphicsDevice == null)
            {
                throw new ArgumentNullException(nameof(graphicsDevice));
            }
            this.graphicsDevice = graphicsDevice;
        }

        [Metadata("flt.library.graphics.direct3d11.buffers.structuredbuffer", "StructuredBuffer", "Direct3D11", SubCategory = "", Author = "daldetro", Help = "")]
        [Operator(false)]
        [FlowControl("Apply", true)]
        public StructuredBufferReadView Create<T>(
            Spread<T> data,
            BufferMode bufferMode = BufferMode.Immutable) where T : struct
        {
            // Switching modes releases everything, so a buffer of the old kind is never reused.
            if (bufferMode != this.bufferMode)
            {
                Dispose();
            }

            this.bufferMode = bufferMode;

            // Immutable contents can't be rewritten, so every call in this mode rebuilds the
            // buffer.
            if (this.bufferMode == BufferMode.Immutable)
            {
                Dispose();
            }

            // A size change forces a new buffer; for example, going from 100 to 120 elements
            // disposes the 100-element buffer.
            if (readView != null && data.SliceCount != readView.ElementCount)
            {
                Dispose();
            }

            // An empty spread creates nothing.
            if (data.SliceCount > 0)
            {
                if (this.bufferMode == BufferMode.Immutable)
                {
                    using (var buffer = graphicsDevice.ResourceFactory.CreateImmutableStructuredBuffer(data.Buffer, data.SliceCount))
                    {
                        readView = buffer.AcquireReadView();
                    }
                }
                else if (this.bufferMode == BufferMode.Default)
                {
                    // The buffer is null only on the first call or after one of the disposes
                    // above. The view is acquired once, together with the buffer.
                    if (defaultBuffer == null)
                    {
                        defaultBuffer = graphicsDevice.ResourceFactory.CreateDefaultStructuredBuffer<T>(data.SliceCount);
                        readView = defaultBuffer.AcquireReadView();
                    }
                    // Rewrites the existing buffer's contents every call.
                    graphicsDevice.GraphicsContext.WriteStructuredBuffer(defaultBuffer, data.Buffer);
                }
                else if (this.bufferMode == BufferMode.Dynamic)
                {
                    if (dynamicBuffer == null)
                    {
                        dynamicBuffer = graphicsDevice.ResourceFactory.CreateDynamicStructuredBuffer<T>(data.SliceCount);
                        readView = dynamicBuffer.AcquireReadView();
                    }
                    // The dynamic write passes SliceCount explicitly, unlike the Default path.
                    graphicsDevice.GraphicsContext.WriteStructuredBuffer(dynamicBuffer, data.Buffer, data.SliceCount);
                }
            }

            return readView;
        }

        public void Dispose()
        {
            SeldaVik.Core.Utilities.SafeDispose(ref readView);
            SeldaVik.Core.Utilities.SafeDispose(ref dynamicBuffer);
            SeldaVik.Core.Utilities.SafeDispose(ref defaultBuffer);
        }
    }
}
