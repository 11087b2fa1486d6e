/*
 * A plain value type that groups ambient, diffuse and specular colours with a specular intensity.
 */
using SharpDX;

namespace SeldaVik.Core.Graphics.Materials
{
    public struct BasicColorMaterial
    {
        public Color4 AmbientColor;
        public Color4 DiffuseColor;
        public Vector3 SpecularColor;
        public float SpecularIntensity;
    }
}
