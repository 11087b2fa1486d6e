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
    /// A simple 1d dynamic texture class
    /// </summary>
    public class DynamicTexture1d : IDisposable
    {
        private ResourceTracker resourceTracker;
        private Texture1D texture;

        internal ResourceTracker ResourceTracker { get { return resourceTracker; } }

        /// <summary>
        /// The texture is registered as soon as the wrapper exists. resourceTracker must be
        /// non-null, since Register is called on it directly.
        /// </summary>
        private DynamicTexture1d(Texture1D texture, ResourceTracker resourceTracker)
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
        public static DynamicTexture1d SingleArray(Device device, ResourceTracker resourceTracker, 
            int width, Format format)
        {
            if (device == null) {
                throw new ArgumentNullException("device");
            }
            // Zero or negative widths are rejected before any device call.
            if (width <= 0) {
                throw new ArgumentNullException("width", "Width must be greater than 0");
            }

            var description = Texture1dDescriptionPresets.Dynamic(
                width: width,
                format: format
            );

            return new DynamicTexture1d(new Texture1D(device, description), resourceTracker);
        }

        /// <summary>
        /// Hands out the wrapped texture itself. It is disposed with this wrapper, so it must not
        /// be used after Dispose.
        /// </summary>
        public static implicit operator Texture1D(DynamicTexture1d texture)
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
