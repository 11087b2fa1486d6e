// Stand-in for FeralTic's DX11Texture3D (the FeralTic DX11 layer, see README.md): a volume texture
// on the SharpDX stand-in's Texture3D. None is loaded here (TextureLoader.LoadTexture3D refuses).
using System;
using SharpDX.Direct3D11;
using SharpDX.DXGI;

namespace FeralTic.DX11.Resources
{
    public class DX11Texture3D : IDxTexture3D, IDisposable
    {
        public Texture3D Resource { get; private set; }

        public ShaderResourceView ShaderView { get; private set; }

        public int Width { get { return Resource.Description.Width; } }

        public int Height { get { return Resource.Description.Height; } }

        public int Depth { get { return Resource.Description.Depth; } }

        public Format Format { get { return Resource.Description.Format; } }

        public void Dispose()
        {
            ShaderView?.Dispose();
            Resource?.Dispose();
        }
    }
}
