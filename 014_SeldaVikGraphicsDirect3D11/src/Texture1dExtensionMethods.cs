using SharpDX.Direct3D11;
using System.Diagnostics.Contracts;
using System.Linq;

namespace SeldaVik.Graphics.Direct3D11
{
    /// <summary>
    /// These extension methods allow to easily acquire specific texture views from textures
    /// </summary>
    public static class Texture1dExtensionMethods
    {
        /// <summary>
        /// The wrapper converts implicitly to its Texture1D, and the view registers with the same
        /// tracker as the texture.
        /// </summary>
        public static Texture1dReadView AcquireReadView(this DynamicTexture1d texture)
        {
            return new Texture1dReadView(texture, texture.ResourceTracker);
        }
    }
}
