/*
 * Creates depth views over a DepthStencilCube and fills a caller-supplied array with six of them,
 * calling AcquireDepthView once for each index from 0 to 5.
 */
namespace SeldaVik.Graphics.Direct3D11
{
    public static class DepthStencilCubeExtensionMethods
    {
        public static Texture2dDepthView AcquireDepthView(this DepthStencilCube depthStencil, int sliceIndex)
        {
            return Texture2dDepthView.Default(depthStencil);
        }

        /// <summary>
        /// Writes renderViews[0] through renderViews[5]. The array must have at least six elements,
        /// or indexing throws IndexOutOfRangeException.
        /// </summary>
        public static void AquireSliceRenderViews(this DepthStencilCube renderTarget, Texture2dDepthView[] renderViews)
        {
            for (int i = 0; i < 6; ++i)
            {
                renderViews[i] = AcquireDepthView(renderTarget, i);
            }
        }
    }
}
