/*
 * Holds a directional light's direction, color and AO factor.
 */
namespace SeldaVik.Core.Graphics.Lights
{
    using SharpDX;

    public struct DirectionalLight
    {
        public Vector3 Direction;
        public float AOFactor;
        public Vector3 Color;        
    }
}
