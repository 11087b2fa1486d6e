/*
 * Computes light view and projection matrices for a directional light's shadow map by delegating
 * to ShadowMapUtilities. The fit is made either around a bounding box or around an existing
 * view-projection. Only the light's Direction is read, and inflate is passed through unchanged
 * with a default of 3.
 */
namespace SeldaVik.Library.Graphics.Lights
{
    using SeldaVik.Core;
    using SeldaVik.Core.Attributes;
    using SeldaVik.Core.Graphics;
    using SeldaVik.Core.Graphics.Lights;
    using SeldaVik.Core.Maths;
    using SeldaVik.Runtime;
    using SeldaVik.Runtime.Attributes;
    using SharpDX;
    [FunctionLibrary("ShadowMaps")]
    public static class ShadowMaps
    {
        [Metadata("flt.library.graphics.lights.directionalmap.boundingbox", "FitBoundingBox", "DirectionalLight", SubCategory = "ShadowMap", Author = "daldetro")]
        [Operator(false)]
        [Slicewise(false)]
        public static void DirectionalLightBoundingBox
            (DirectionalLight directionalLight, BoundingBox boundingBox, [Default(3.0f)]float inflate,
            out Matrix lightView, out Matrix lightProjection)
        {
            // The box is reduced to its center and its largest side before fitting, so a box of
            // size (2, 8, 4) is passed on with the single extent 8.
            ShadowMapUtilities.FromBoundingBox(directionalLight.Direction, boundingBox.Center(),
                   boundingBox.Size().MaxComponent(), inflate, out lightView, out lightProjection);
        }

        [Metadata("flt.library.graphics.lights.directionalmap.viewprojection", "FitViewProjection", "DirectionalLight", SubCategory = "ShadowMap", Author = "daldetro")]
        [Operator(false)]
        [Slicewise(false)]
        public static void DirectionalLightViewProjection
            (DirectionalLight directionalLight, Matrix viewProjection, [Default(3.0f)] float inflate, out Matrix lightView, out Matrix lightProjection)
        {
            ShadowMapUtilities.FromViewProjection(directionalLight.Direction, viewProjection, inflate, out lightView, out lightProjection);
        }
    }
}
