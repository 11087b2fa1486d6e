/*
 * Viewport content that draws a texture into a given viewport with a full-screen triangle. The
 * texture is fetched through a delegate on every draw. Bounds are fixed at 100 by 75 at the
 * origin, and the content reports itself as its own element.
 */
using FeralTic.DX11;
using SeldaVik.Core.DX11.Rendering;
using SeldaVik.Runtime.Graph;
using SharpDX;
using SharpDX.Direct3D11;
using SharpDX.DXGI;
using System;

namespace SeldaVik.Core.DX11
{
    public class TextureContent : IViewportContent
    {
        Func<ShaderResourceView> textureFunc;

        public TextureContent(Func<ShaderResourceView> textureFunc)
        {
            this.textureFunc = textureFunc;
        }

        private RectangleF rect = new RectangleF(0, 0, 100f, 75.0f);
        public RectangleF Bounds
        {
            get { return rect; }
        }

        public object ContentElement
        {
            get { return this; }
        }

        public Runtime.Graph.ContentType ContentType
        {
            get { return Runtime.Graph.ContentType.Info; }
        }

        public event EventHandler BoundsChanged;

        private void RaiseBoundsChanged()
        {
            if (BoundsChanged != null)
                BoundsChanged(this, new EventArgs());
        }

        public void Draw(RenderDevice device, RenderContext context, ViewportF viewport)
        {
            // The first current viewport is saved and set back after drawing, so the caller's
            // viewport is the same afterwards.
            var vport = context.Context.Rasterizer.GetViewports<ViewportF>()[0];
            context.Context.Rasterizer.SetViewport(viewport);

            // Stages are cleared before the full-screen triangle is applied, so shaders or
            // resources from earlier draws are not carried into this one.
            context.ClearPipelineStages();
            // textureFunc runs on each draw, so a texture replaced between frames is shown without
            // rebuilding this object.
            device.Primitives.ApplyFullTri(context, this.textureFunc());
            device.Primitives.FullScreenTriangle.Draw(context);

            context.Context.Rasterizer.SetViewport(vport);
        }
    }
}
