/*
 * Reads GPU buffer contents back to the CPU as a Spread<T>. For each call it creates a staging
 * buffer from the view's parent buffer, copies the view into it on the graphics context, and then
 * reads the staging buffer into a new array. The structured overload sizes the array by element
 * count, while the raw overload sizes it by byte size divided by the size of T. A null view yields
 * an empty spread.
 */
using System;
using SeldaVik.Core.Collections;
using SeldaVik.Runtime.Attributes;
using SeldaVik.Graphics.Direct3D11;

namespace SeldaVik.Library.Graphics.Direct3D11
{
    [ServiceImporter]
    public class ReadbackBufferGeneric : IDisposable
    {
        private Direct3D11GraphicsDevice graphicsDevice;
        private StagingBuffer stagingBuffer;

        public ReadbackBufferGeneric(Direct3D11GraphicsDevice graphicsDevice)
        {
            if (graphicsDevice == null)
            {
                throw new ArgumentNullException(nameof(graphicsDevice));
            }
            this.graphicsDevice = graphicsDevice;
        }

        [Metadata("flt.library.graphics.direct3d11.buffers.readbackstructuredbuffer", "Readback", "Direct3D11.StructuredBuffer", SubCategory = "", Author = "daldetro", Help = "")]
        [Operator(false)]
        [FlowControl("Apply", true)]
        public Spread<T> Read<T>(StructuredBufferReadView readView) where T : struct
        {
            // A null view skips all GPU work and returns an empty spread.
            if (readView != null)
            {
                // The staging buffer is created per call from the parent buffer and disposed as
                // soon as the read finishes.
                using (var stagingBuffer = StagingBuffer.FromBuffer(readView.ParentBuffer))
                {
                    // The copy into staging must come first; reading before it would return stale
                    // staging contents.
                    graphicsDevice.GraphicsContext.Copy(readView, stagingBuffer);
                    var array = new T[readView.ElementCount];
                    // ReadData takes a SharpDX DeviceContext, so the graphics context is cast to
                    // it.
                    stagingBuffer.ReadData((SharpDX.Direct3D11.DeviceContext)graphicsDevice.GraphicsContext, array);
                    return new Spread<T>(array, array.Length);
                }
            }
            return new Spread<T>();
        }

        [Metadata("flt.library.graphics.direct3d11.buffers.readbackrawbuffer", "Readback", "Direct3D11.RawBuffer", SubCategory = "", Author = "daldetro", Help = "")]
        [Operator(false)]
        [FlowControl("Apply", true)]
        public Spread<T> Read<T>(RawBufferReadView readView) where T : struct
        {
            if (readView != null)
            {
                using (var stagingBuffer = StagingBuffer.FromBuffer(readView.ParentBuffer))
                {
                    graphicsDevice.GraphicsContext.Copy(readView, stagingBuffer);
                    // Integer division gives the element count. For example, a 16-byte buffer read
                    // as float gives 4 elements, and a 10-byte buffer read as int gives 2, with
                    // the trailing bytes dropped.
                    var array = new T[readView.ParentBuffer.Description.SizeInBytes / SharpDX.Utilities.SizeOf<T>()];
                    stagingBuffer.ReadData((SharpDX.Direct3D11.DeviceContext)graphicsDevice.GraphicsContext, array);
                    return new Spread<T>(array, array.Length);
                }
            }
            return new Spread<T>();
        }

        public void Dispose()
        {
            SeldaVik.Core.Utilities.SafeDispose(ref stagingBuffer);
        }
    }
}
