// Stand-in for FeralTic's DX11DepthStencil (the FeralTic DX11 layer, see README.md): a depth
// buffer drawn into through its depth view (and a read-only one), its depth read through a shader
// view; a clear fills its bytes.
using System;
using SharpDX.Direct3D11;
using SharpDX.DXGI;

namespace FeralTic.DX11.Resources
{
    public class DX11DepthStencil : IDxTexture2D, IDxShaderResource, IDxDepthStencil
    {
        public DX11DepthStencil(DxDevice device, int width, int height, SampleDescription sampleDescription, eDepthFormat format)
        {
            Format typeless, depth, read;
            switch (format)
            {
                case eDepthFormat.D16: typeless = Format.R16_Typeless; depth = Format.D16_UNorm; read = Format.R16_UNorm; break;
                case eDepthFormat.D32_Float: typeless = Format.R32_Typeless; depth = Format.D32_Float; read = Format.R32_Float; break;
                default: typeless = Format.R24G8_Typeless; depth = Format.D24_UNorm_S8_UInt; read = Format.R24_UNorm_X8_Typeless; break;
            }
            Resource = new Texture2D(device.Device, new Texture2DDescription
            {
                Width = width,
                Height = height,
                MipLevels = 1,
                ArraySize = 1,
                Format = typeless,
                SampleDescription = sampleDescription,
                Usage = ResourceUsage.Default,
                BindFlags = BindFlags.DepthStencil | BindFlags.ShaderResource
            });
            var multisampled = sampleDescription.Count > 1;
            var dimension = multisampled ? DepthStencilViewDimension.Texture2DMultisampled : DepthStencilViewDimension.Texture2D;
            DepthView = new DepthStencilView(device.Device, Resource, new DepthStencilViewDescription { Format = depth, Dimension = dimension });
            ReadOnlyView = new DepthStencilView(device.Device, Resource, new DepthStencilViewDescription
            {
                Format = depth,
                Dimension = dimension,
                Flags = DepthStencilViewFlags.ReadOnlyDepth | (format == eDepthFormat.D24 ? DepthStencilViewFlags.ReadOnlyStencil : DepthStencilViewFlags.None)
            });
            var shader = new ShaderResourceViewDescription
            {
                Format = read,
                Dimension = multisampled ? SharpDX.Direct3D.ShaderResourceViewDimension.Texture2DMultisampled : SharpDX.Direct3D.ShaderResourceViewDimension.Texture2D
            };
            shader.Texture2D.MipLevels = 1;
            ShaderView = new ShaderResourceView(device.Device, Resource, shader);
            if (format == eDepthFormat.D24)
            {
                var stencil = new ShaderResourceViewDescription { Format = Format.X24_Typeless_G8_UInt, Dimension = shader.Dimension };
                stencil.Texture2D.MipLevels = 1;
                Stencil = DX11Texture2D.FromReference(Resource, new ShaderResourceView(device.Device, Resource, stencil));
            }
        }

        public Texture2D Resource { get; private set; }

        public int Width { get { return Resource.Description.Width; } }

        public int Height { get { return Resource.Description.Height; } }

        /// <summary>The format the depth is read in through the shader view.</summary>
        public Format Format { get { return ShaderView.Description.Format; } }

        public DepthStencilView DepthView { get; private set; }

        /// <summary>Depth (and stencil) can't be written through this one, so the shader view may be read meanwhile.</summary>
        public DepthStencilView ReadOnlyView { get; private set; }

        public ShaderResourceView ShaderView { get; private set; }

        /// <summary>The stencil bits read as a texture (D24 only; null otherwise).</summary>
        public DX11Texture2D Stencil { get; private set; }

        public void Clear(RenderContext context, bool clearDepth = true, bool clearStencil = true, float depth = 1.0f, byte stencil = 0)
        {
            var flags = (clearDepth ? DepthStencilClearFlags.Depth : 0) | (clearStencil ? DepthStencilClearFlags.Stencil : 0);
            if (flags != 0)
                context.Context.ClearDepthStencilView(DepthView, flags, depth, stencil);
        }

        public void Dispose()
        {
            if (Stencil != null) Stencil.ShaderView.Dispose();
            ShaderView.Dispose();
            ReadOnlyView.Dispose();
            DepthView.Dispose();
            Resource.Dispose();
        }
    }
}
