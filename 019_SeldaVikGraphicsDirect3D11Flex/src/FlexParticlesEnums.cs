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
        /// The values from here on use 1 &lt;&lt; n, so each one sets a single bit of its own and
        /// HasFlag tests across them do not overlap.
        /// </summary>
        Anisotropy = 1 << 3,
        Density = 1 << 4,

        RigidBodies = 1 << 5,
        RestPosition = 1 << 6,

        DisplayIndices = 1 << 7
    }

    public struct FlexEnvironmentD3DOptions
    {
        public bool enableTextureCoordinates, enableTriangleIndices;
        public bool EnableAnisotropy, EnableDensity, EnableRigid, EnableNeightbours;
    }
}
