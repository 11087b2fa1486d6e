/*
 * Describes spline geometry through readonly fields: data layout, control points per spline,
 * spline count and the attribute list.
 */
using System.Collections.Generic;

namespace SeldaVik.Core.Graphics.Geometry.Splines
{
    public sealed class SplineGeometryDescription
    {
        public readonly SplineDataLayout DataLayout;
        public readonly IReadOnlyList<SplineAttributeDescription> Attributes;
        public readonly int ControlPointPerSpline;
        public readonly int SplineCount;

        /// <summary>
        /// Stores the params array by reference with no copy and no validation, so later changes to
        /// the array show through Attributes; when no attributes are passed, the list is empty.
        /// </summary>
        public SplineGeometryDescription(SplineDataLayout dataLayout,
            int controlPointPerSpline,
            int splineCount,
            params SplineAttributeDescription[] attributes)
        {
            DataLayout = dataLayout;
            Attributes = attributes;
            ControlPointPerSpline = controlPointPerSpline;
            SplineCount = splineCount;
        }
    }
}
