/*
 * Wraps scene environment settings as graph-callable functions: each method returns a newly built
 * settings object, one for fog and one for render options, with its arguments copied field by
 * field. Neither method validates or clamps its inputs, so any value reaches whatever consumes the
 * object.
 */
namespace SeldaVik.Library.Graphics.Lights
{
    using SeldaVik.Core;
    using SeldaVik.Core.Attributes;
    using SeldaVik.Core.Graphics;
    using SeldaVik.Runtime;
    using SeldaVik.Runtime.Attributes;
    using SharpDX;

    [FunctionLibrary("EnvironmentSettings")]

    public static class EnvironmentSettings
    {
        [Metadata("flt.library.graphics.environment.fog.join", "FogSettings", "Join", SubCategory = "", Author = "daldetro")]
        [Operator(false)]
        public static SceneFogSettings JoinFog
        (
        [Default(new float[] { 1f, 1f, 1f, 1f })]
        Color4 color,
        float start = 1f,
        float density = 1f,
        float planeToDistanceFactor = 0f)
        {
            // planeToDistanceFactor lands in DepthToDistanceFoctor and start lands in
            // StartDistance; the default color is opaque white (1, 1, 1, 1).
            return new SceneFogSettings()
            {
                Color = color,
                Density = density,
                DepthToDistanceFoctor = planeToDistanceFactor,
                StartDistance = start
            };
        }
    }


    [FunctionLibrary("EnvironmentSettings")]

    public static class RenderOptions
    {
        [Metadata("flt.library.graphics.renderoptions.join", "RenderOptions", "Join", SubCategory = "", Author = "daldetro")]
        [Operator(false)]
        public static SceneRenderOptions Options
        (
        RenderPath renderPath,
        PointLightOptimization pointLightOptimization,
        bool enableDepthPrepass,
        MsaaSampleCount editorMsaaLevel)
        {
            // editorMsaaLevel is stored as EditorSampleCount, and renderPath becomes the preferred
            // path in PrefferedRenderPath.
            return new SceneRenderOptions()
            {
                PrefferedRenderPath = renderPath,
                PointLightOptimization = pointLightOptimization,
                EnableDepthPrepass = enableDepthPrepass,
                EditorSampleCount = editorMsaaLevel,
            };
        }
    }
}
