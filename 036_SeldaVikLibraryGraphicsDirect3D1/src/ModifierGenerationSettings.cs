/*
 * Function library node that packs generation options into a
 * GeometryModifierContext.ModifierSettings value, which modifiers such as Decimate take as input.
 */
using SeldaVik.Core.Attributes;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Graphics.Direct3D11.GpuGeometry;
using SeldaVik.Graphics.Direct3D11.GpuGeometry.Shaders;
using SeldaVik.Runtime.Attributes;
using SharpDX;
namespace SeldaVik.Library.Graphics.Direct3D11
{
    [FunctionLibrary("Generation Settings")]
    public static class ModifierGenerationSettings
    {
        [MetadataAttribute("flt.library.graphics.direct3d11.modifiers.generationSettings", "GenerationSettings", "Direct3D11", SubCategory = "Geometry", Author = "daldetro", Help = "")]
        [OperatorAttribute(false)]
        public static GeometryModifierContext.ModifierSettings Set(bool FixedGeneration, [DefaultAttribute(true)] bool failOnZeroAmount, int fixedGenerationPass, int fixedGenerationFail, int GenerationOffsetPass, int GenerationOffsetFail)
        {
            // Each boolean becomes an integer, 1 or 0. FixedDisplacementStrength starts at (1, 1,
            // 1), and modifiers such as Decimate overwrite its X. For example,
            // FixedGeneration=true and failOnZeroAmount=false give FixedGeneration 1 and
            // FailOnZeroAmount 0.
            return new GeometryModifierContext.ModifierSettings()
            {
                FixedDisplacementStrength = Vector3.One,

                FixedGeneration = FixedGeneration ? 1 : 0,
                FailOnZeroAmount = failOnZeroAmount ? 1 : 0,
                FixedGenerationFail = fixedGenerationFail,
                FixedGenerationPass = fixedGenerationPass,
                GenerationOffsetFail = GenerationOffsetFail,
                GenerationOffsetPass = GenerationOffsetPass
            };
        }


    }
}
