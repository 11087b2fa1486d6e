/*
 * Builds a read view over an ImmutableTexture2d, passing it the texture and the tracker that
 * texture was registered with.
 */
namespace SeldaVik.Graphics.Direct3D11
{
    public static class ImmutableTexture2d2dExtensionMethods
    {
        public static Texture2dReadView AcquireReadView(this ImmutableTexture2d texture)
        {
            return new Texture2dReadView(texture, texture.ResourceTracker);
        }
    }
}
