/*
 * Wraps a texture created together with its initial pixel data, using the description from
 * TextureDescriptionPresets.Immutable. Both factories validate the device and size and build the
 * texture and its data in one step. They then pass it to the private constructor, which takes
 * ownership and registers it with the ResourceTracker; Dispose unregisters and releases it.
 */
using System;

using ShaderResourceView = SharpDX.Direct3D11.ShaderResourceView;
using Texture2D = SharpDX.Direct3D11.Texture2D;

using Texture2DDescription = SharpDX.Direct3D11.Texture2DDescription;
using BindFlags = SharpDX.Direct3D11.BindFlags;
using SharpDX;
using SharpDX.DXGI;
using Device = SharpDX.Direct3D11.Device;
using Format = SharpDX.DXGI.Format;

namespace SeldaVik.Graphics.Direct3D11
{
    public class ImmutableTexture2d : IDisposable
    {
        private readonly ResourceTracker resourceTracker;
        private Texture2D texture;


        internal ResourceTracker ResourceTracker => resourceTracker;

        /// <summary>
        /// Takes ownership of an already-created texture and registers it. The factories call this
        /// only after creation has succeeded.
        /// </summary>
        private ImmutableTexture2d(Texture2D texture, ResourceTracker resourceTracker)
        {
            this.texture = texture;
            this.resourceTracker = resourceTracker;
            this.resourceTracker.Register(this.texture);
        }

        /// <summary>
        /// Rejects a null device and a non-positive width or height before any GPU work. The single
        /// DataRectangle supplies the only subresource.
        /// </summary>
        public static ImmutableTexture2d SingleSlice(Device device, ResourceTracker resourceTracker, SharpDX.Size2 size, Format format, DataRectangle dataRectangle)
        {
            if (device == null) throw new ArgumentNullException(nameof(device));
            if (size.Width <= 0) throw new ArgumentNullException(nameof(size), "Width must be greater than 0");
            if (size.Height <= 0) throw new ArgumentNullException(nameof(size), "Height must be greater than 0");

            var desc = TextureDescriptionPresets.Immutable(size, format);            
            return new ImmutableTexture2d(new Texture2D(
                device, 
                desc,
                new[] {dataRectangle}), resourceTracker);
        }
        
        /// <summary>
        /// Sets the mip count to the number of data rectangles, one per level, starting at full
        /// size. For example, three rectangles for a 64x64 texture describe levels of 64x64, 32x32
        /// and 16x16.
        /// </summary>
        public static ImmutableTexture2d MultipleMips(Device device,ResourceTracker resourceTracker, SharpDX.Size2 size, Format format, params DataRectangle[] mipLevelsData)
        {
            if (device == null) throw new ArgumentNullException(nameof(device));
            if (size.Width <= 0) throw new ArgumentNullException(nameof(size), "Width must be greater than 0");
            if (size.Height <= 0) throw new ArgumentNullException(nameof(size), "Height must be greater than 0");

            var desc = TextureDescriptionPresets.Immutable(size, format);
            desc.MipLevels =  mipLevelsData.Length;
            return new ImmutableTexture2d(new Texture2D(
                device, 
                desc,
                mipLevelsData),resourceTracker);
        }        

        /// <summary>
        /// Returns the wrapped texture itself; Dispose releases it.
        /// </summary>
        public static implicit operator Texture2D(ImmutableTexture2d texture)
        {
            return texture.texture;
        }

        public void Dispose()
        {
            resourceTracker.UnRegister(texture);
            SeldaVik.Core.Utilities.SafeDispose(ref texture);
        }
    }
}
