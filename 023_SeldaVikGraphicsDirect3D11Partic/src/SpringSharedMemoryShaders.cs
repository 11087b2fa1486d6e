/*
 * Holds shared-memory spring compute shaders from SpringsSharedMemory.fx, one per strand
 * resolution, compiled with and without PARTICLE_USE_SELECTION set to 1. Unlike SpringShaders, the
 * arrays hold SharpDX ComputeShader objects directly, and GetShader returns them as they are.
 */
using System;
using SharpDX.Direct3D11;
using SharpDX;

using SeldaVik.Core.Graphics;
using SeldaVik.Core.Maths;

namespace SeldaVik.Graphics.Direct3D11.Particles
{
    [ShaderCollection("Particles : springs force", SchaderCollectionStorage.PreferShared)]
    public class SpringSharedMemoryShaders : IDisposable
    {
        /// <summary>
        /// The enum value indexes the resolution arrays, so its six members must stay in the order
        /// of the six STRAND_RESOLUTION strings; for example, Twelve is 2 and picks 12.
        /// </summary>
        public enum Resolutions
        {
            Four,
            Eight,
            Twelve,
            Sixteen,
            ThirtyTwo,
            SixtyFour
        }

        [ShaderStringRange("STRAND_RESOLUTION", "4", "8", "12", "16", "32", "64")]
        [ShaderDescriptor("/fx/particles/behaviours/force//SpringsSharedMemory.fx", "CS", ShaderByteCodeType.ComputeShader)]
        private ComputeShader[] cs;

        [ShaderStringRange("STRAND_RESOLUTION", "4", "8", "12", "16", "32", "64")]
        [ShaderMacro("PARTICLE_USE_SELECTION", "1")]
        [ShaderDescriptor("/fx/particles/behaviours/force//SpringsSharedMemory.fx", "CS", ShaderByteCodeType.ComputeShader)]
        private ComputeShader[] cs_selection;

        public ComputeShader GetShader(Resolutions resolution, bool useSelection)
        {
            if (useSelection)
                return cs_selection[(int)resolution];
            return cs[(int)resolution];
        }

        public void Dispose()
        {
            SeldaVik.Core.Utilities.SafeDisposeAll(cs);
            SeldaVik.Core.Utilities.SafeDisposeAll(cs_selection);
        }
    }
}
