/*
 * Owns a read view and a render view over one RGBA8 texture with a full mip chain, so a pass can
 * render into it and later sample it.
 */
using System;
using SharpDX;
using SharpDX.DXGI;
using SharpDX.Direct3D;
using SharpDX.Mathematics.Interop;
using SeldaVik.Graphics;
using SeldaVik.Graphics.Direct3D11;
using Rendertarget2dExtensionMethods = SeldaVik.Graphics.Direct3D11.Rendertarget2dExtensionMethods;
using SharpDX.Direct3D11;
using SeldaVik.Core;

namespace SeldaVik.Graphics.Direct3D11.Compositing
{
    public class MipTargetResource : IDisposable
    {
        private Texture2dReadView readView;

        private Texture2dRenderView renderView;

        public Size2 Size
        {
            get => renderView.Size;
        }

        public Texture2dRenderView RenderView
        {
            get { return renderView; }
        }

        public Texture2dReadView ShaderView
        {
            get { return readView; }
        }

        public MipTargetResource(Direct3D11GraphicsDevice graphicsDevice, Size2 size)
        {
            // The texture is created typeless so both views can read it as R8G8B8A8_UNorm; the
            // wrapper is disposed once the two views are taken, and only the views are kept and
            // disposed later.
            using (var rt = RenderTarget2d.WithFullMip(graphicsDevice, size, Format.R8G8B8A8_Typeless, true))
            {
                this.readView = rt.AcquireReadView(Format.R8G8B8A8_UNorm);
                this.renderView = rt.AcquireRenderView(Format.R8G8B8A8_UNorm);
            }
        }

        public void Dispose()
        {
            readView.Dispose();
            renderView.Dispose();
        }
    }
}
