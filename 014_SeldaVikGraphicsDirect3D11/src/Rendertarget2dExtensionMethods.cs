/*
 * View factories for RenderTarget2d. They build whole-resource read, render and unordered views,
 * optionally with a caller-chosen format, and arrays holding one view per slice or per mip level.
 * Every view is built from the target's texture and its ResourceTracker.
 */
using Format = SharpDX.DXGI.Format;
namespace SeldaVik.Graphics.Direct3D11
{
    public static class Rendertarget2dExtensionMethods
    {
        public static Texture2dReadView AcquireReadView(this RenderTarget2d renderTarget)
        {
            return new Texture2dReadView(renderTarget, renderTarget.ResourceTracker);
        }

        public static Texture2dReadView AcquireReadView(this RenderTarget2d renderTarget, Format format)
        {
            return Texture2dReadView.WithFormat(renderTarget, renderTarget.ResourceTracker, format);
        }

        public static Texture2dRenderView AcquireRenderView(this RenderTarget2d renderTarget)
        {
            return new Texture2dRenderView(renderTarget, renderTarget.ResourceTracker);
        }

        public static Texture2dRenderView AcquireRenderView(this RenderTarget2d renderTarget, Format format)
        {
            return Texture2dRenderView.WithFormat(renderTarget, renderTarget.ResourceTracker, format);
        }

        public static Texture2dUnorderedView AcquireUnorderedView(this RenderTarget2d renderTarget, Format format)
        {
            return Texture2dUnorderedView.WithFormat(renderTarget, renderTarget.ResourceTracker, format);
        }

        /// <summary>
        /// Creates one render view per array slice, counted by the cached SliceCount. For example,
        /// an Array target made with sliceCount 4 gives views for slices 0 to 3.
        /// </summary>
        public static Texture2dRenderView[] GetIndividualSliceRenderViews(this RenderTarget2d renderTarget)
        {
            Texture2dRenderView[] result = new Texture2dRenderView[renderTarget.SliceCount];
            for (int i = 0; i < result.Length; ++i)
            {
                result[i] = Texture2dRenderView.ArraySlice(renderTarget, renderTarget.ResourceTracker, i);
            }

            return result;
        }
        
        /// <summary>
        /// Creates one render view per mip level, counted by MipLevelCount read from the live
        /// texture, so full-chain targets get a view for every allocated level.
        /// </summary>
        public static Texture2dRenderView[] GetIndividualMipRenderViews(this RenderTarget2d renderTarget)
        {
            Texture2dRenderView[] result = new Texture2dRenderView[renderTarget.MipLevelCount];
            for (int i = 0; i < result.Length; ++i)
            {
                result[i] = Texture2dRenderView.MipSlice(renderTarget, renderTarget.ResourceTracker, i);
            }

            return result;
        }
        
        /// <summary>
        /// Same per-mip layout as the render views, but each entry is a read view of a single
        /// level.
        /// </summary>
        public static Texture2dReadView[] GetIndividualMipReadViews(this RenderTarget2d renderTarget)
        {
            Texture2dReadView[] result = new Texture2dReadView[renderTarget.MipLevelCount];
            for (int i = 0; i < result.Length; ++i)
            {
                result[i] = Texture2dReadView.MipSlice(renderTarget, renderTarget.ResourceTracker, i);
            }

            return result;
        }
        
        /// <summary>
        /// Per-slice read views, counted by SliceCount as for the per-slice render views.
        /// </summary>
        public static Texture2dReadView[] GetIndividualSliceReadViews(this RenderTarget2d renderTarget)
        {
            Texture2dReadView[] result = new Texture2dReadView[renderTarget.SliceCount];
            for (int i = 0; i < result.Length; ++i)
            {
                result[i] = Texture2dReadView.ArraySlice(renderTarget, renderTarget.ResourceTracker, i);
            }

            return result;
        }
    }
}
