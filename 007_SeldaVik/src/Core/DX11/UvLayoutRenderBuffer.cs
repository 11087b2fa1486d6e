/*
 * Wraps three pooled targets of one size, rendered into together and read back as shader views: a
 * two-channel float UV target, a 32-bit unsigned ID target and a 24-bit depth-stencil buffer.
 * GetPooled is the only way to build one. It locks the three resources and stores an action that
 * unlocks them, which Release runs. Between those two calls, Clear and BindRender prepare the
 * targets for a draw.
 */
using FeralTic.DX11;
using FeralTic.DX11.Resources;
using SharpDX;
using SharpDX.Direct3D11;
using SharpDX.DXGI;
using System;

namespace SeldaVik.Core.DX11
{
    /// <summary>
    /// this is a special render target with uvMap attached.
    /// can be used for object based render rasterization (baking)
    /// </summary>
    public class UvLayoutRenderBuffer
    {
        private readonly DX11RenderTarget2D uvBuffer;
        private readonly DX11RenderTarget2D idBuffer;
        private readonly DX11DepthStencil depthBuffer;
        private readonly Size2 size;

        private readonly Action releaseAction;

        public Size2 Size
        {
            get { return this.size; }
        }

        public ShaderResourceView UvBufferView
        {
            get { return this.uvBuffer.ShaderView; }
        }

        public ShaderResourceView IdBufferView
        {
            get { return this.idBuffer.ShaderView; }
        }

        public DepthStencilView ReadStencilView
        {
            get { return this.depthBuffer.ReadOnlyView; }
        }

        /// <summary>
        /// Size is taken from the UV target, so all three targets are expected to share it, as
        /// GetPooled makes them.
        /// </summary>
        private UvLayoutRenderBuffer( DX11RenderTarget2D uvBuffer, DX11RenderTarget2D idBuffer, DX11DepthStencil depthBuffer, Action releaseAction)
        {
            this.uvBuffer = uvBuffer;
            this.idBuffer = idBuffer;
            this.depthBuffer = depthBuffer;
            this.releaseAction = releaseAction;
            this.size = new Size2(uvBuffer.Width, uvBuffer.Height);
        }

        public void Clear(RenderContext context)
        {
            depthBuffer.Clear(context);
            // Every UV channel starts at float.MinValue, far outside any real coordinate, so
            // texels that no draw touched stand apart from written ones. The ID target starts
            // black.
            uvBuffer.Clear(context, new Color4(float.MinValue, float.MinValue, float.MinValue, float.MinValue));
            idBuffer.Clear(context, Color.Black);
        }

        public void BindRender(RenderContext context)
        {
            // Depth, UV and ID targets are pushed as one set. This method does not pop, so the
            // caller must pop the target stack after drawing.
            context.RenderTargetStack.Push(depthBuffer, false, uvBuffer, idBuffer);
        }

        public void Release()
        {
            // Returns all three resources to the pool. Do not use the object after this; calling
            // it again runs the unlocks again.
            releaseAction.Invoke();
        }

        public static UvLayoutRenderBuffer GetPooled(RenderDevice device, Size2 size)
        {
            var uv = device.ResourcePool.LockRenderTarget(size.Width, size.Height, Format.R32G32_Float);
            var id = device.ResourcePool.LockRenderTarget(size.Width, size.Height, Format.R32_UInt);
            var d = device.ResourcePool.LockDepth(size.Width, size.Height, new SampleDescription(1, 0), eDepthFormat.D24);
            // The closure holds the pool locks themselves, not just their elements, so release
            // goes through each lock's own UnLock.
            var action = new Action(() =>
            {
                uv.UnLock();
                id.UnLock();
                d.UnLock();
            });
            var res = new UvLayoutRenderBuffer(uv, id, d.Element, action);
            return res;
        }

        /// <summary>
        /// UV layout debug
        /// </summary>
        public DX11RenderTarget2D UVMapDebug
        {
            get
            {
                return this.uvBuffer;
            }
        }

        /// <summary>
        /// depthbuffer debug
        /// </summary>
        public DX11DepthStencil DepthDebug
        {
            get
            {
                return this.depthBuffer;
            }
        }

        /// <summary>
        /// Stencil debug
        /// </summary>
        public DX11Texture2D StencilDebug
        {
            get
            {
                return this.depthBuffer.Stencil;
            }
        }
    }
}
