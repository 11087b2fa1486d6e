/*
 * Holds a GpuArray<T> for a node that takes a Spread<T>. Create releases the held array through
 * Dispose and then returns the field.
 */
using System;
using SeldaVik.Core.Collections;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Runtime.Attributes;

namespace SeldaVik.Library.Graphics.Direct3D11
{
    [ServiceImporter]
    public class GpuBufferGeneric<T> : IDisposable where T : struct
    {
        private Direct3D11GraphicsDevice graphicsDevice;

        /// <summary>
        /// Owned by this instance and released in Dispose.
        /// </summary>
        private GpuArray<T> array;

        public GpuBufferGeneric(Direct3D11GraphicsDevice graphicsDevice)
        {
            if (graphicsDevice == null)
            {
                throw new ArgumentNullException(nameof(graphicsDevice));
            }
            this.graphicsDevice = graphicsDevice;
        }

        [Metadata("flt.library.graphics.direct3d11.buffers.gpubuffer", "GpuBuffer", "Direct3D11", SubCategory = "", Author = "daldetro", Help = "")]
        [Operator(false)]
        [FlowControl("Apply", true)]
        public GpuArray<T> Create(Spread<T> data)
        {
            // Releases any array from a previous call before returning.
            Dispose();

            return array;
        }

        public void Dispose()
        {
            SeldaVik.Core.Utilities.SafeDispose(ref array);
        }
    }
}
