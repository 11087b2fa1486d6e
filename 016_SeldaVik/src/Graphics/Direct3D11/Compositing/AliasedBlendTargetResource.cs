/*
 * Creates one single-mip typeless RGBA8 render target and keeps three views of the same memory: a
 * UNorm view for reading in shaders, a UNorm render view, and an R32_UInt unordered view, so the
 * same pixels can be read and written as packed 32-bit integers.
 */
using System;
using SeldaVik.Graphics.Direct3D11;
using SharpDX;
using SharpDX.DXGI;
using SharpDX.Direct3D11;
using BufferDescription = SharpDX.Direct3D11.BufferDescription;

namespace SeldaVik.Graphics.Direct3D11.Compositing
{
    public class AliasedBlendTargetResource : IDisposable
    {
        Texture2dReadView readView;
        Texture2dRenderView renderView;
        Texture2dUnorderedView unorderedView;

        public Size2 Size => renderView.Size;
        public Texture2dRenderView RenderView => renderView;
        public Texture2dReadView ShaderView => readView;
        public Texture2dUnorderedView UnorderedView => unorderedView;

        public AliasedBlendTargetResource(Direct3D11GraphicsDevice graphicsDevice,  Size2 size)
        {
            // The three views acquired here are what this object keeps and later disposes. The
            // render target wrapper itself is disposed as soon as the block ends.
            using(var rt = RenderTarget2d.SingleMip(graphicsDevice, size, Format.R8G8B8A8_Typeless, true))
            {
                readView = rt.AcquireReadView(Format.R8G8B8A8_UNorm);
                renderView = rt.AcquireRenderView(Format.R8G8B8A8_UNorm);
                unorderedView = rt.AcquireUnorderedView(Format.R32_UInt);
            }
        }
        public void Dispose()
        {
            readView.Dispose();
            renderView.Dispose();
            unorderedView.Dispose();
        }
    }
}
