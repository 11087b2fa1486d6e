/*
 * Holds the compute shader variants for the colour density behaviour. There is one entry point,
 * and its variants are declared per colour write mode and per selection flag. GetShader maps a
 * mode and flag to an array slot, and Dispose releases the array.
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
       name: "Particles : color density",
       storage: SchaderCollectionStorage.Default)]
    public class ColorDensityShaders : IDisposable
    {
        /// <summary>
        /// Unlike the other colour collections, this enum puts Alpha first, so Alpha is 0 and Rgba
        /// is 1 in the index arithmetic.
        /// </summary>
        public enum ColorWriteMode
        {
            Alpha,
            Rgba
        }

        [ShaderDescriptor(
            path: "/fx/particles/behaviours/postintegrate//ColorDensity.fx",
            entryPoint: "CS",
            shaderType: ShaderByteCodeType.ComputeShader)]
        [ShaderBoolMacro("PARTICLE_USE_SELECTION", ShaderBoolMacro.Mode.ZeroOne)]
        [ShaderEnumMacroRange("COLOR_WRITE_MODE", typeof(ColorWriteMode))]
        private ComputeShaderResource[] cs;

        public ComputeShaderResource GetShader(ColorWriteMode write_mode, bool useSelection)
        {
            // Alpha with selection gives 0 * 2 + 1 = 1, and Rgba without selection gives 2.
            var index = (int)write_mode * 2;
            if (useSelection)
                index++;

            return cs[index];
        }

        public void Dispose()
        {
            Utilities.SafeDisposeAll(cs);
        }
    }


}
