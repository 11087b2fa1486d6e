/*
 * Enums passed to native calls: BufferType to NvFlexAllocBuffer and FlexMapFlags to NvFlexMap.
 * FlexPhase's masks match NvFlexMakePhaseWithChannels, and Channel0 to Channel6 fill exactly the
 * 0x7F000000 bits.
 */
using System;

namespace SeldaVik.Graphics.Direct3D11.Flex.Interop
{
    public enum BufferType
    {
        Host = 0,
        Device = 1
    }

    public enum FlexMapFlags
    {
        Wait = 0,
        DoNotWait = 1,
        MapDiscard = 2
    }

    [Flags]
    public enum FlexPhase
    {
        GroupMask = 0x000FFFFF,
        PhaseFlagsMask = 0x00F00000,
        PhaseShapeChannelMask = 0x7F000000,

        SelfCollide = 1 << 20,
        SelfCollideFilter = 1 << 21,
        Fluid = 1 << 22,
        Unused = 1 << 23,

        Channel0 = 1 << 24,
        Channel1 = 1 << 25,
        Channel2 = 1 << 26,
        Channel3 = 1 << 27,
        Channel4 = 1 << 28,
        Channel5 = 1 << 29,
        Channel6 = 1 << 30
    }
}
