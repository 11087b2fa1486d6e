/*
 * Holds three sets of compute shader variants built from the same DampVelocity entry point: one
 * with only the damp macro, one with only the clamp macro, and one with both. Within each set the
 * only variation is the selection flag, so every getter indexes its array with 0 or 1. Callers
 * choose a getter by which of damping and clamping they want. Dispose releases all three sets.
 */
using System;
using SharpDX;
using SharpDX.Direct3D11;

using SeldaVik.Core.Graphics;
using SeldaVik.Core;
using SeldaVik.Graphics.Direct3D11.Algorithms;
using Utilities = SeldaVik.Core.Utilities;

namespace SeldaVik.Graphics.Direct3D11.Particles
{
    [ShaderCollection(
       name: "Particles : damp velocity",
       storage: SchaderCollectionStorage.Default)]
    public class DampVelocityShaders : IDisposable
    {
        /// <summary>
        /// This set defines ENABLE_DAMP only, so the clamp part of the shader is not enabled.
        /// </summary>
        [ShaderDescriptor(
            path: "/fx/particles/behaviours/postintegrate//DampVelocity.fx",
            entryPoint: "CS",
            shaderType: ShaderByteCodeType.ComputeShader)]
        [ShaderBoolMacro("PARTICLE_USE_SELECTION", ShaderBoolMacro.Mode.ZeroOne)]
        [ShaderMacro("ENABLE_DAMP", "1")]
        private ComputeShaderResource[] cs_dampOnly;

        /// <summary>
        /// This set defines ENABLE_CLAMP only.
        /// </summary>
        [ShaderDescriptor(
            path: "/fx/particles/behaviours/postintegrate//DampVelocity.fx",
            entryPoint: "CS",
            shaderType: ShaderByteCodeType.ComputeShader)]
        [ShaderBoolMacro("PARTICLE_USE_SELECTION", ShaderBoolMacro.Mode.ZeroOne)]
        [ShaderMacro("ENABLE_CLAMP", "1")]
        private ComputeShaderResource[] cs_ClampOnly;

        /// <summary>
        /// Both macros are defined here, giving one shader that damps and clamps in a single pass
        /// rather than two dispatches.
        /// </summary>
        [ShaderDescriptor(
            path: "/fx/particles/behaviours/postintegrate//DampVelocity.fx",
            entryPoint: "CS",
            shaderType: ShaderByteCodeType.ComputeShader)]
        [ShaderBoolMacro("PARTICLE_USE_SELECTION", ShaderBoolMacro.Mode.ZeroOne)]
        [ShaderMacro("ENABLE_DAMP", "1")]
        [ShaderMacro("ENABLE_CLAMP", "1")]
        private ComputeShaderResource[] cs_DampClamp;

        public ComputeShaderResource GetDampShader(bool useSelection)
        {
            // Index 0 is the variant without selection and index 1 is the one with selection. The
            // same layout holds for all three arrays.
            var index = useSelection ? 1 : 0;
            return cs_dampOnly[index];
        }

        public ComputeShaderResource GetClampShader(bool useSelection)
        {
            var index = useSelection ? 1 : 0;
            return cs_ClampOnly[index];
        }

        public ComputeShaderResource GetDampClampShader(bool useSelection)
        {
            var index = useSelection ? 1 : 0;
            return cs_DampClamp[index];
        }

        public void Dispose()
        {
            Utilities.SafeDisposeAll(cs_ClampOnly);
            Utilities.SafeDisposeAll(cs_DampClamp);
            Utilities.SafeDisposeAll(cs_dampOnly);
        }
    }


}
