namespace SeldaVik.Core.Graphics.Lights
{
    using SharpDX;

    /// <summary>
    /// A spot light as shaders read it: a point light's rows followed by the cone's direction,
    /// its opening angle and the falloff towards the cone's edge.
    /// </summary>
    public struct SpotLight
    {
        public Vector3 Position;
        public float AttenuationStart;
        public Vector3 Color;
        public float AttenuationEnd;
        public Vector3 Direction;
        public float Fov;
        public float FovDecay;
    }
}
