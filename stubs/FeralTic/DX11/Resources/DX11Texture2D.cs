// Stand-in for FeralTic's DX11Texture2D (the FeralTic DX11 layer, see README.md): a texture made on
// a RenderDevice, its bytes set subresource by subresource through the device's context.
using System;
using SharpDX;
using SharpDX.Direct3D11;
using SharpDX.DXGI;

namespace FeralTic.DX11.Resources
{
    public class DX11Texture2D : IDxTexture2D
    {
        internal DX11Texture2D(Texture2D resource)
        {
            Resource = resource;
        }

        public Texture2D Resource { get; private set; }

        /// <summary>
        /// Opens a texture that another device shares by its handle. The stand-in's shared handle is
        /// the texture's own pointer; Format.Unknown keeps the shared texture's format, any other
        /// format must be the one it has.
        /// </summary>
        public static DX11Texture2D FromSharedHandle(RenderDevice device, IntPtr handle, Format format)
        {
            var shared = SharpDX.DXGI.StandInObject.Resolve<Texture2D>(handle);
            if (shared == null)
                throw new ArgumentException("No shared texture has this handle", "handle");
            if (format != Format.Unknown && format != shared.Description.Format)
                throw new ArgumentException("The shared texture is " + shared.Description.Format + ", not " + format, "format");
            return new DX11Texture2D(shared);
        }

        /// <summary>A one-level texture of the given pixels, rows packed.</summary>
        internal static DX11Texture2D FromPixels(RenderDevice device, int width, int height, Format format, byte[] pixels)
        {
            var data = new TextureData(format, width, height, 1, 1);
            data.Subresources[0] = pixels;
            return new DX11Texture2D(data.CreateTexture(device, ResourceOptionFlags.None));
        }

        public void Dispose()
        {
            Resource.Dispose();
        }
    }
}
