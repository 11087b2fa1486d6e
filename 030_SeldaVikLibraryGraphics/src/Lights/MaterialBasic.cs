/*
 * Builds material values for the graph, one for the basic shading model and one for path tracing,
 * by filling an out parameter field by field. Every input color is multiplied by its own alpha and
 * reduced to three components, so alpha acts as an intensity scale rather than as transparency.
 */
namespace SeldaVik.Library.Graphics.Lights
{
    using SeldaVik.Core.Attributes;
    using SeldaVik.Core.Graphics.Materials;
    using SeldaVik.Runtime;
    using SeldaVik.Runtime.Attributes;
    using SharpDX;
    using SeldaVik.Core.Graphics;
    [FunctionLibrary("MaterialBasic")]
    public static class MaterialBasic
    {
        [Metadata("flt.library.graphics.material.join", "Material", "Join", SubCategory = "Basic", Author = "daldetro")]
        [Operator(false)]
        [Slicewise(false)]
        public static void Join(out ColorMaterial output,

        [Default(new float[] { 0f, 0f, 0f, 1f })]
        Color4 emissiveColor,
        [Default(new float[] { 0.5f, 0.5f, 0.5f, 1f })]
        Color4 diffuseColor,
        [Default(new float[] { 0.5f, 0.5f, 0.5f, 0.2f })]
        Color4 specularColor,
        float ambientIntensity = 0.1f,
        float aoFactor = 1.0f,
        float reflectionIntensity = 1.0f,
        float roughness = 1.0f)
        {
            // Because output is an out value assigned field by field, every field must be set
            // before the method returns, and a field added to the material needs an assignment
            // here. Example: emissive (1, 0.5, 0, 0.5) becomes (0.5, 0.25, 0).
            output.emissive = emissiveColor.ToVector3() * emissiveColor.Alpha;
            output.diffuseColor = diffuseColor.ToVector3() * diffuseColor.Alpha;
            // The default specular (0.5, 0.5, 0.5, 0.2) therefore ends up as (0.1, 0.1, 0.1).
            output.specularColor = specularColor.ToVector3() * specularColor.Alpha; 
            output.ambientIntensity = ambientIntensity;
            output.aoFactor = aoFactor;
            output.reflectionIntensity = reflectionIntensity;
            output.roughness = roughness;
        }


        [Metadata("flt.library.graphics.pathtracingmaterial.join", "Material", "Join", SubCategory = "PathTracing", Author = "daldetro")]
        [Operator(false)]
        [Slicewise(false)]

        public static void PathTracingJoin(out PathTracingMaterial output,
            PathTracerMaterialKind kind,
            [Default(new float[] { 0f, 0f, 0f, 1f })]
        Color4 emissiveColor,
        [Default(new float[] { 0.5f, 0.5f, 0.5f, 1f })]
        Color4 color,
        float reflectionFactor = 0.0f,
        float roughness = 0.5f)
        {
            output.Kind = kind;
            output.reflectionFactor = reflectionFactor;
            // Uses the same alpha scaling as Join, so the default color (0.5, 0.5, 0.5, 1) stays
            // (0.5, 0.5, 0.5).
            output.EmissiveColor = emissiveColor.ToVector3() * emissiveColor.Alpha;
            output.Color = color.ToVector3() * color.Alpha;
            output.roughness = roughness;
        }
    }
}
