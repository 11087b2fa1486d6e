using System.Runtime.InteropServices;

namespace EvveTo.Particles
{
    /// <summary>
    /// The emit counters as the shaders read them from cbEmitData (one 16-byte register and one
    /// more element, padded to 32 bytes).
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Size = 32)]
    public struct EmitData
    {
        public uint MaxParticles;
        public uint EmitCount;
        public uint EmitOffset;
        public uint ThisFrameCount;
        public uint ThisFrameStartOffset;
    }
}
