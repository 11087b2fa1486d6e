using System;

namespace SeldaVik.Graphics.Direct3D11.Flex.Interop
{
    [Flags]
    public enum CollisionShapeFlags : int
    {
        // bitfield that describes a geometry object
        TypeMask = 0x7,			// bit mask to extract geometry type

        Dynamic = 1 << 3,		// particles will interact with this geometry and be moved accordingly
        Trigger = 1 << 4,		// particles will ignore this shape during position update
    }
}
