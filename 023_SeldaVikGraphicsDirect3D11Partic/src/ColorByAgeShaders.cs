/*
 * Holds the compute shader variants that colour particles from a curve sampled by age. There are
 * two sets, one for the CS_Curve entry point and one for CS_CurveArray, and each is declared with
 * one macro for the colour write mode and one for the selection flag. Callers pick a variant by
 * write mode and selection and get back the stored shader resource. Dispose releases every variant
 * in both sets.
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
       name: "Particles : color by age",
       storage: SchaderCollectionStorage.Default)]
    public class ColorByAgeShaders : IDisposable
    {
        /// <summary>
        /// The numeric value of each member feeds the variant index in the getters, so reordering
        /// or inserting members changes which shader a caller receives.
        /// </summary>
        public enum ColorWriteMode
        {
            Rgb,
            Rgba,
            Alpha
        }

        [ShaderDescriptor(
            path: "/fx/particles/behaviours/postintegrate//ColorByAge.fx",
            entryPoint: "CS_Curve",
            shaderType: ShaderByteCodeType.ComputeShader)]
        [ShaderBoolMacro("PARTICLE_USE_SELECTION", ShaderBoolMacro.Mode.ZeroOne)]
        [ShaderEnumMacroRange("COLOR_WRITE_MODE", typeof(ColorWriteMode))]
        private ComputeShaderResource[] cs_curve;

        [ShaderDescriptor(
            path: "/fx/particles/behaviours/postintegrate//ColorByAge.fx",
            entryPoint: "CS_CurveArray",
            shaderType: ShaderByteCodeType.ComputeShader)]
        [ShaderBoolMacro("PARTICLE_USE_SELECTION", ShaderBoolMacro.Mode.ZeroOne)]
        [ShaderEnumMacroRange("COLOR_WRITE_MODE", typeof(ColorWriteMode))]
        private ComputeShaderResource[] cs_curveArray;

        public ComputeShaderResource GetCurveShader(ColorWriteMode write_mode, bool useSelection)
        {
            // The index allows two entries per write mode, selection off then on. Rgba with
            // selection gives 1 * 2 + 1 = 3, and Alpha without selection gives 2 * 2 = 4.
            var index = (int)write_mode * 2;
            if (useSelection)
                index++;

            return cs_curve[index];
        }

        /// <summary>
        /// This uses the same index layout as GetCurveShader but reads the CS_CurveArray set.
        /// </summary>
        public ComputeShaderResource GetCurveArrayShader(ColorWriteMode write_mode, bool useSelection)
        {
            var index = (int)write_mode * 2;
            if (useSelection)
                index++;

            return cs_curveArray[index];
        }

        public void Dispose()
        {
            Utilities.SafeDisposeAll(cs_curve);
            Utilities.SafeDisposeAll(cs_curveArray);
        }
    }


}
