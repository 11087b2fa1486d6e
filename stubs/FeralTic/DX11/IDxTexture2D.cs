// Stand-in for FeralTic's IDxTexture2D (the FeralTic DX11 layer, see README.md): a 2D texture
// (or cube or array of them) that nodes hand to each other and shaders read.
using System;
using SharpDX.Direct3D11;
using SharpDX.DXGI;

namespace FeralTic.DX11
{
    public interface IDxTexture2D : IDxShaderResource, IDisposable
    {
        /// <summary>The texture holding the description and the bytes.</summary>
        Texture2D Resource { get; }

        int Width { get; }

        int Height { get; }

        Format Format { get; }
    }
}
