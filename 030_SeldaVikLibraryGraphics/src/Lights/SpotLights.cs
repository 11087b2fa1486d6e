/*
 * Reads spot-light geometry out of a Light as a view matrix, a projection matrix and a line
 * segment along its axis. All three methods read Position, Direction and Radius directly from the
 * light passed in.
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
    [FunctionLibrary("Spotlight")]
    public static class SpotLights
    {
        [Metadata("flt.library.graphics.lights.spot.viewmatrix", "View", "SpotLight", SubCategory = "", Author = "daldetro")]
        [Operator(false)]
        [Slicewise(false)]
        public static Matrix ViewMatrix(Light spotLight)
        {
            return spotLight.ViewLH;
        }

        [Metadata("flt.library.graphics.lights.spot.projectionatrix", "Projection", "SpotLight", SubCategory = "", Author = "daldetro")]
        [Operator(false)]
        [Slicewise(false)]
        public static Matrix ProjectionMatrix(Light spotLight, float nearPlane, float farPlane,
            bool useCustomFar)
        {
            // The far plane is the light's Radius unless useCustomFar is true. With Radius 10 and
            // useCustomFar false, farPlane is ignored and 10 is used.
            return spotLight.ProjectionLH(nearPlane, useCustomFar ? farPlane : spotLight.Radius);
        }

        [Metadata("flt.library.graphics.lights.spot.segment", "Segment", "SpotLight", SubCategory = "", Author = "daldetro")]
        [Operator(false)]
        [Slicewise(false)]
        public static LineSegment3 Segment(Light spotLight)
        {
            // The segment ends at Position + Direction * Radius: position (0, 5, 0), direction (0,
            // -1, 0) and radius 2 give an end at (0, 3, 0).
            return new LineSegment3(spotLight.Position, spotLight.Position + spotLight.Direction * spotLight.Radius);
        }
    }
}
