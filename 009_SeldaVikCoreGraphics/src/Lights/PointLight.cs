namespace SeldaVik.Core.Graphics.Lights
{
    using SharpDX;

    /// <summary>
    /// A point light as shaders read it: each Vector3 is followed by a float, so the struct packs
    /// into two 16-byte rows.
    /// </summary>
    public struct PointLight
    {
        public Vector3 Position;
        public float AttenuationStart;
        public Vector3 Color;
        public float AttenuationEnd;
    }
}
