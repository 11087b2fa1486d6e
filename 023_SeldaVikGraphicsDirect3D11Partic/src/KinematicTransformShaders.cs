/*
 * Holds the kinematic transform compute shader in two variants, without and with particle
 * selection. GetShader picks one by the flag, and Dispose releases both.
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
       name: "Particles : kinematic transform",
       storage: SchaderCollectionStorage.Default)]
    public class KinematicTransformShaders : IDisposable
    {
        [ShaderDescriptor(
            path: "/fx/particles/behaviours/postintegrate//KinematicTransform.fx",
            entryPoint: "CS",
            shaderType: ShaderByteCodeType.ComputeShader)]
        [ShaderBoolMacro("PARTICLE_USE_SELECTION", ShaderBoolMacro.Mode.ZeroOne)]
        private ComputeShaderResource[] cs;

        /// <summary>
        /// Index 0 runs on every particle and index 1 is the selection variant.
        /// </summary>
        public ComputeShaderResource GetShader(bool useSelection)
        {
            var index = useSelection ? 1 : 0;
            return cs[index];
        }

        public void Dispose()
        {
            Utilities.SafeDisposeAll(cs);
        }
    }


}
