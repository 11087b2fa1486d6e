// Stand-in for FeralTic's DX11CubeDepthStencil (the FeralTic DX11 layer, see README.md): the depth
// buffer of a cube render target, six square faces tested all at once or a face at a time through
// SliceDepthViews.
using System;
using SharpDX.Direct3D11;
using SharpDX.DXGI;

namespace FeralTic.DX11.Resources
{
    public class DX11CubeDepthStencil : IDxDepthStencil, IDisposable
    {
        public DX11CubeDepthStencil(DxDevice device, int size, SampleDescription sampleDescription, eDepthFormat format)
        {
            Format typeless, depth;
            switch (format)
            {
                case eDepthFormat.D16: typeless = Format.R16_Typeless; depth = Format.D16_UNorm; break;
                case eDepthFormat.D32_Float: typeless = Format.R32_Typeless; depth = Format.D32_Float; break;
                default: typeless = Format.R24G8_Typeless; depth = Format.D24_UNorm_S8_UInt; break;
            }
            Resource = new Texture2D(device.Device, new Texture2DDescription
            {
                Width = size,
                Height = size,
                MipLevels = 1,
                ArraySize = 6,
                Format = typeless,
                SampleDescription = sampleDescription,
                Usage = ResourceUsage.Default,
                BindFlags = BindFlags.DepthStencil | BindFlags.ShaderResource,
                OptionFlags = ResourceOptionFlags.TextureCube
            });
            var all = new DepthStencilViewDescription.Texture2DArrayResource { ArraySize = 6 };
            DepthView = new DepthStencilView(device.Device, Resource, new DepthStencilViewDescription { Format = depth, Dimension = DepthStencilViewDimension.Texture2DArray, Texture2DArray = all });
            ReadOnlyView = new DepthStencilView(device.Device, Resource, new DepthStencilViewDescription
            {
                Format = depth,
                Dimension = DepthStencilViewDimension.Texture2DArray,
                Flags = DepthStencilViewFlags.ReadOnlyDepth,
                Texture2DArray = all
            });
            SliceDepthViews = new DX11SliceDepthStencil[6];
            for (var i = 0; i < 6; i++)
                SliceDepthViews[i] = new DX11SliceDepthStencil(device, Resource, depth, i);
        }

        public Texture2D Resource { get; private set; }

        public DepthStencilView DepthView { get; private set; }

        public DepthStencilView ReadOnlyView { get; private set; }

        /// <summary>The faces in the order +X, -X, +Y, -Y, +Z, -Z.</summary>
        public DX11SliceDepthStencil[] SliceDepthViews { get; private set; }

        public void Dispose()
        {
            foreach (var slice in SliceDepthViews)
                slice.Release();
            ReadOnlyView.Dispose();
            DepthView.Dispose();
            Resource.Dispose();
        }
    }
}
