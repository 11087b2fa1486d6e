using System;

namespace SeldaVik.Graphics.Direct3D11.Flex
{
    public enum ParticleInteractionMode
    {
        None = 0,
        Solid = 1,
        Fluid = 2,
        Cloth = 3
    }

    [Flags]
    public enum ParticleInteractionOptions
    {
        None = 0,
        SelfCollide = 1,
        SelfCollideFilter = 2,
        /// <summary>
        /// Fluid is both self-collision bits together, so testing HasFlag(Fluid) needs both of them
        /// set.
        /// </summary>
        Fluid = SelfCollide | SelfCollideFilter
    }

    [Flags]
    public enum FlexOptionalAttributes
    {
        None = 0,

        Color = 1 << 0,

        TextureCoordinates = 1 << 1,
        /// <summary>
        /// Requesting Triangles always turns on TextureCoordinates too, because the value includes
        /// that bit.
        /// </summary>
        Triangles = 1 << 2 | TextureCoordinates,

        /// <summary>
        /// The values from here on use 3 &lt;&lt; n, so each one sets two adjacent bits. Anisotropy
        /// (12) shares bit 3 with Density (24), and Density shares bit 4 with RigidBodies (48), so
        /// HasFlag tests across them overlap.
        /// </summary>
        Anisotropy = 3 << 2,
        Density = 3 << 3,

        RigidBodies = 3 << 4,
        RestPosition = 3 << 5,

        DisplayIndices = 3 << 6
    }

    public struct FlexEnvironmentD3DOptions
    {
        public bool enableTextureCoordinates, enableTriangleIndices;
        public bool EnableAnisotropy, EnableDensity, EnableRigid, EnableNeightbours;
    }
}
