/*
 * Holds the compute shader variants for the bounds behaviour, built from one effect file with
 * three entry points: wrap, clamp and origin. Each field is an array indexed by whether the
 * dispatch works on a selection. The three getters turn that flag into an index, and Dispose
 * releases every array.
 */
using System;

using SeldaVik.Core;
using SeldaVik.Core.Graphics;
using SeldaVik.Graphics.Direct3D11.Algorithms;

namespace SeldaVik.Graphics.Direct3D11.Particles
{
    /// <summary>
    /// Bounds behaviour shaders.
    /// </summary>
    [ShaderCollection("Particles : bounds", SchaderCollectionStorage.Default)]
    public class BoundsShaders : IDisposable
    {
        /// <summary>
        /// Variants of the wrap entry point, built per PARTICLE_USE_SELECTION value; the getter
        /// reads index 0 when the value is off and index 1 when it is on.
        /// </summary>
        [ShaderDescriptor(
            "/fx/particles/behaviours/postintegrate//Bounds.fx",
            "CS_Warp", ShaderByteCodeType.ComputeShader)]
        [ShaderBoolMacro("PARTICLE_USE_SELECTION", ShaderBoolMacro.Mode.ZeroOne)]
        [ShaderMacro("PARTICLE_ENABLE_INITIALPOSITION", "0")]
        private ComputeShaderResource[] cs_warp;

        [ShaderDescriptor(
            "/fx/particles/behaviours/postintegrate//Bounds.fx",
            "CS_Clamp", ShaderByteCodeType.ComputeShader)]
        [ShaderBoolMacro("PARTICLE_USE_SELECTION", ShaderBoolMacro.Mode.ZeroOne)]
        [ShaderMacro("PARTICLE_ENABLE_INITIALPOSITION", "0")]
        private ComputeShaderResource[] cs_clamp;

        /// <summary>
        /// Only this set is built with PARTICLE_ENABLE_INITIALPOSITION at 1. This matches Bounds,
        /// where Origin is the one mode that asks for InitialPosition as input.
        /// </summary>
        [ShaderDescriptor(
            "/fx/particles/behaviours/postintegrate//Bounds.fx",
            "CS_Origin", ShaderByteCodeType.ComputeShader)]
        [ShaderBoolMacro("PARTICLE_USE_SELECTION", ShaderBoolMacro.Mode.ZeroOne)]
        [ShaderMacro("PARTICLE_ENABLE_INITIALPOSITION", "1")]
        private ComputeShaderResource[] cs_origin;

        public ComputeShaderResource GetWarpShader(bool useSelection)
        {
            // A useSelection of false picks index 0 and true picks index 1, so GetWarpShader(true)
            // returns cs_warp[1].
            int offset = 0;
            if (useSelection)
                offset = 1;

            return cs_warp[offset];
        }

        public ComputeShaderResource GetOriginShaders(bool useSelection)
        {
            int offset = 0;
            if (useSelection)
                offset = 1;

            return cs_origin[offset];
        }

        public ComputeShaderResource GetClampShaders(bool useSelection)
        {
            int offset = 0;
            if (useSelection)
                offset = 1;

            return cs_clamp[offset];
        }

        /// <summary>
        /// <see cref="T:System.IDisposable"/>
        /// </summary>
        public void Dispose()
        {
            Utilities.SafeDisposeAll(cs_warp);
            Utilities.SafeDisposeAll(cs_origin);
            Utilities.SafeDisposeAll(cs_clamp);
        }
    }
}
