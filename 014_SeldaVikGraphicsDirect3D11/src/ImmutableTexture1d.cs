using SeldaVik.Core;
using SeldaVik.Graphics;
using SharpDX;
using SharpDX.Direct3D11;
using SharpDX.DXGI;
using System;
using System.Diagnostics.Contracts;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.ConstrainedExecution;
using Device = SharpDX.Direct3D11.Device;

namespace SeldaVik.Graphics.Direct3D11
{
    /// <summary>
    /// A simple 1d immutable texture class
    /// </summary>
    public class ImmutableTexture1d : IDisposable
    {
        private ResourceTracker resourceTracker;
        private Texture1D texture;

        /// <summary>
        /// resourceTracker must be non-null, since Register is called on it directly.
        /// </summary>
        private ImmutableTexture1d(Texture1D texture, ResourceTracker resourceTracker)
        {
            this.texture = texture;
            this.resourceTracker = resourceTracker;
            this.resourceTracker.Register(this.texture);
        }

        /// <summary>
        /// Constructs a simple 1d texture, which has a single array which is accessible to shaders
        /// All texture index field are set to 1 by default.
        /// Index 1 corresponds to MIPMAP 0 or FIRST ARRAY POSITION in a texture array
        /// </summary>
        /// <param name="width">Texture width</param>
        /// <param name="format">Texture's pixel format</param>
        /// <param name="dataStream">Texture's pixel data</param>
        public static ImmutableTexture1d SingleArray(Device device, ResourceTracker resourceTracker,
            int width, Format format, DataStream dataStream)
        {
            if (device == null) {
                throw new ArgumentNullException("device");
            }
            if (width <= 0) {
                throw new ArgumentNullException("width", "Width must be greater than 0");
            }

            var description = Texture1dDescriptionPresets.Immutable(
                width: width,
                format: format
            );

            // The single stream is the initial data for the only mip of the only slice, because an
            // immutable texture can't be written after creation.
            return new ImmutableTexture1d(new Texture1D(device, description, new[] { dataStream }), resourceTracker);
        }

        /// <summary>
        /// Constructs a simple array 1d texture, which has multiple arrays
        /// accessible to shaders. All texture index field are set to the array size.
        /// </summary>
        /// <param name="width">Texture width</param>
        /// <param name="pixelSize">The size of a single pixel in bytes</param>
        /// <param name="format">Texture's pixel format</param>
        /// <param name="dataStream">Texture's pixel data</param>
        public static ImmutableTexture1d Array(SharpDX.Direct3D11.Device device, ResourceTracker resourceTracker, 
            int width, int pixelSize, SharpDX.DXGI.Format format, params DataStream[] dataStream)
        {
            if (device == null) {
                throw new ArgumentNullException("device");
            }
            if (width <= 0) {
                throw new ArgumentNullException("width", "Width must be greater than 0");
            }

            // The number of streams sets ArraySize. At least one stream is needed, and each stream
            // becomes one slice.
            var description = Texture1dDescriptionPresets.ImmutableArray(
                width: width,
                arraySize: dataStream.Length,
                format: format
            );

            DataBox[] boxes = new DataBox[dataStream.Length];

            for (var i = 0; i < boxes.Length; i++) {
                boxes[i].DataPointer = dataStream[i].DataPointer;
                // A 1D slice is a single row, so row and slice pitch are both the row size.
                // Example: width 256 at 16 bytes per pixel gives 4096. pixelSize must match
                // format, since it isn't derived from it.
                boxes[i].RowPitch = (int)(pixelSize * width);
                boxes[i].SlicePitch = (int)(pixelSize * width);
            }

            return new ImmutableTexture1d(new Texture1D(device, description, boxes), resourceTracker);
        }

        /// <summary>
        /// Hands out the wrapped texture itself. It is disposed with this wrapper, so it must not
        /// be used after Dispose.
        /// </summary>
        public static implicit operator Texture1D(ImmutableTexture1d texture)
        {
            return texture.texture;
        }

        /// <summary>
        /// Disposes the texture and removes it from resource tracking
        /// </summary>
        public void Dispose()
        {
            // UnRegister runs while the field still holds the tracked texture, before SafeDispose
            // releases it.
            resourceTracker.UnRegister(texture);
            SeldaVik.Core.Utilities.SafeDispose(ref texture);
        }
    }
}
