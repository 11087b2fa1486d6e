/*
 * Helpers that create views over a DepthStencil2d. Each passes the wrapper, which converts
 * implicitly to its texture; the read-view helper also passes the wrapper's ResourceTracker and a
 * caller-chosen format.
 */
using Format = SharpDX.DXGI.Format;

namespace SeldaVik.Graphics.Direct3D11
{
    public static class DepthStencil2dExtensionMethods
    {
        public static Texture2dDepthView AcquireDepthView(this DepthStencil2d depthStencil)
        {
            return Texture2dDepthView.Default(depthStencil);
        }

        public static Texture2dDepthView AcquireReadonlyDepthView(this DepthStencil2d depthStencil)
        {
            return Texture2dDepthView.Readonly(depthStencil);
        }

        /// <summary>
        /// The caller names the concrete view format because the read-write factories create the
        /// texture with a typeless format.
        /// </summary>
        public static Texture2dReadView AcquireReadView(this DepthStencil2d depthStencil, Format format)
        {
            return Texture2dReadView.WithFormat(depthStencil, depthStencil.ResourceTracker, format);
        }
    }
}
