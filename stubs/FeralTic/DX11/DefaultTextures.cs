// Stand-in for FeralTic's default textures (the FeralTic DX11 layer, see README.md): one-pixel
// textures of a device, made once with it.
using System;
using FeralTic.DX11.Resources;
using SharpDX.DXGI;

namespace FeralTic.DX11
{
    public class DefaultTextures : IDisposable
    {
        public DefaultTextures(RenderDevice device)
        {
            BlackTexture = DX11Texture2D.FromPixels(device, 1, 1, Format.R8G8B8A8_UNorm, new byte[] { 0, 0, 0, 255 });
            WhiteTexture = DX11Texture2D.FromPixels(device, 1, 1, Format.R8G8B8A8_UNorm, new byte[] { 255, 255, 255, 255 });
        }

        /// <summary>Opaque black, 1x1.</summary>
        public DX11Texture2D BlackTexture { get; private set; }

        /// <summary>Opaque white, 1x1.</summary>
        public DX11Texture2D WhiteTexture { get; private set; }

        public void Dispose()
        {
            WhiteTexture.Dispose();
            BlackTexture.Dispose();
        }
    }
}
