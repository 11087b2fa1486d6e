/*
 * Plain mutable settings for a light's intensity map; the constructor starts it disabled, in
 * IntensityMultiply mode, with an identity tiling matrix, a factor of 1 and texture index 0.
 */
namespace SeldaVik.Core.Graphics.Lights
{
    using SharpDX;  

    public class IntensityMapSettings
    {
        public bool Enabled;

        public LightMapMode Mode;

        public Matrix TextureTilingTransform;

        public float IntensityFactor;

        public int IntensityTextureIndex;

        public IntensityMapSettings()
        {
            this.Enabled = false;
            this.Mode = LightMapMode.IntensityMultiply;
            this.TextureTilingTransform = Matrix.Identity;
            this.IntensityFactor = 1f;
            this.IntensityTextureIndex = 0;
        }
    }
}
