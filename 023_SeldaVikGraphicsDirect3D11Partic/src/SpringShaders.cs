/*
 * Holds the strand spring compute shaders, compiled from Springs.fx once per strand resolution in
 * three flavours: plain, with USE_INITIAL_AS_REST_LENGTH set to 1, and with PARTICLE_USE_SELECTION
 * set to 1. GetShader picks the flavour from two flags and then indexes it by resolution. Dispose
 * frees all three arrays.
 */
using System;
using SeldaVik.Core;
using SeldaVik.Core.Graphics;
using SeldaVik.Core.Maths;

namespace SeldaVik.Graphics.Direct3D11.Particles
{
    [ShaderCollection("Particles : springs", SchaderCollectionStorage.PreferShared)]
    public class SpringShaders : IDisposable
    {
        /// <summary>
        /// The enum's integer value is the array index, so member order must follow the
        /// STRAND_RESOLUTION values below: Four is 0 and maps to 4, and SixtyFour is 5 and maps to
        /// 64.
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
        [ShaderDescriptor("/fx/particles/behaviours/force//Springs.fx", "CS", ShaderByteCodeType.ComputeShader)]
        private ComputeShaderResource[] cs;

        [ShaderMacro("USE_INITIAL_AS_REST_LENGTH", "1")]
        [ShaderStringRange("STRAND_RESOLUTION", "4", "8", "12", "16", "32", "64")]
        [ShaderDescriptor("/fx/particles/behaviours/force//Springs.fx", "CS", ShaderByteCodeType.ComputeShader)]
        private ComputeShaderResource[] cs_initial;

        [ShaderMacro("PARTICLE_USE_SELECTION", "1")]
        [ShaderStringRange("STRAND_RESOLUTION", "4", "8", "12", "16", "32", "64")]
        [ShaderDescriptor("/fx/particles/behaviours/force//Springs.fx", "CS", ShaderByteCodeType.ComputeShader)]
        private ComputeShaderResource[] cs_selection;

        public ComputeShaderResource GetShader(Resolutions resolution, bool useSelection, bool useInitialAsRest)
        {
            // Selection takes precedence over the rest-length flag, and no variant combines the
            // two.
            if (useSelection)
                return cs_selection[(int)resolution];
            if (useInitialAsRest)
                return cs_initial[(int)resolution];
            return cs[(int)resolution];
        }

        public void Dispose()
        {
            Utilities.SafeDisposeAll(cs);
            Utilities.SafeDisposeAll(cs_initial);
            Utilities.SafeDisposeAll(cs_selection);
        }
    }
}
