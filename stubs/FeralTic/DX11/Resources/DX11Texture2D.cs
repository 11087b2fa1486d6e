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
        private readonly bool owned = true;

        internal DX11Texture2D(Texture2D resource)
        {
            Resource = resource;
            ShaderView = new ShaderResourceView(resource.Device, resource);
        }

        private DX11Texture2D(Texture2D resource, ShaderResourceView view)
        {
            Resource = resource;
            ShaderView = view;
            owned = false;
        }

        public Texture2D Resource { get; private set; }

        public ShaderResourceView ShaderView { get; private set; }

        public int Width { get { return Resource.Description.Width; } }

        public int Height { get { return Resource.Description.Height; } }

        public Format Format { get { return Resource.Description.Format; } }

        /// <summary>A texture and view made elsewhere, seen as a DX11Texture2D; disposing it leaves them alone.</summary>
        public static DX11Texture2D FromReference(Texture2D texture, ShaderResourceView view)
        {
            return new DX11Texture2D(texture, view);
        }

        /// <summary>A one-level texture of rows rowPitch bytes apart in memory.</summary>
        public static DX11Texture2D CreateImmutable(DxDevice device, int width, int height, Format format, IntPtr data, int rowPitch)
        {
            return new DX11Texture2D(new Texture2D(device.Device, new Texture2DDescription
            {
                Width = width,
                Height = height,
                MipLevels = 1,
                ArraySize = 1,
                Format = format,
                SampleDescription = new SampleDescription(1, 0),
                Usage = ResourceUsage.Immutable,
                BindFlags = BindFlags.ShaderResource
            }, new[] { new DataBox(data, rowPitch, 0) }));
        }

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
            if (!owned)
                return;
            ShaderView.Dispose();
            Resource.Dispose();
        }
    }
}
