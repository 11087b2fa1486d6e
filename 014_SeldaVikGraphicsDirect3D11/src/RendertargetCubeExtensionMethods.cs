/*
 * View helpers for RenderTargetCube: a read view of the whole cube and render views of individual
 * faces, each built with the cube's ResourceTracker.
 */
using Format = SharpDX.DXGI.Format;
namespace SeldaVik.Graphics.Direct3D11
{
    public static class RendertargetCubeExtensionMethods
    {
        public static Texture2dReadView AcquireReadView(this RenderTargetCube renderTarget)
        {
            return new Texture2dReadView(renderTarget, renderTarget.ResourceTracker);
        }

        public static Texture2dReadView AcquireReadView(this RenderTargetCube renderTarget, Format format)
        {
            return new Texture2dReadView(renderTarget, renderTarget.ResourceTracker);
        }

        /// <summary>
        /// sliceIndex picks one of the cube's six array slices, from 0 to 5.
        /// </summary>
        public static Texture2dRenderView AcquireSliceRenderView(this RenderTargetCube renderTarget, int sliceIndex)
        {
            return Texture2dRenderView.ArraySlice(renderTarget, renderTarget.ResourceTracker, sliceIndex);
        }

        /// <summary>
        /// Fills renderViews[0] through renderViews[5] with one render view per face. An array
        /// shorter than six throws IndexOutOfRangeException.
        /// </summary>
        public static void AquireSliceRenderViews(this RenderTargetCube renderTarget, Texture2dRenderView[] renderViews)
        {
            for (int i = 0; i < 6; ++i)
            {
                renderViews[i] = AcquireSliceRenderView(renderTarget, i);
            }
        }
    }
}
