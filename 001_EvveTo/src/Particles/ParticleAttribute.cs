using System;

namespace EvveTo.Particles
{
    /// <summary>
    /// The per-particle buffers a system can hold; flags, so a set of them is bound at once.
    /// </summary>
    [Flags]
    public enum ParticleAttribute
    {
        None = 0,
        Position = 1 << 0,
        Velocity = 1 << 1,
        Force = 1 << 2,
        Color = 1 << 3,
        Age = 1 << 4,
        Size = 1 << 5,
        Normals = 1 << 6,
        EmitterID = 1 << 7,
        Rotation = 1 << 8,
        RotationVelocity = 1 << 9,
        RotationForce = 1 << 10,
        CollisionData = 1 << 11,
        MiscID = 1 << 12,
        InitialPosition = 1 << 13,
        StrandCounter = 1 << 14,
        PositionOld = 1 << 15,
        HASBEEN = 1 << 16,
        BCOLOR = 1 << 17
    }
}
