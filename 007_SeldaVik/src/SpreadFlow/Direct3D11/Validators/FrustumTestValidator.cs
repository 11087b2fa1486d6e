/*
 * Culls draws whose world-space bounding box lies completely outside a frustum built from the
 * frame's view and normalized projection. Passed and failed tests are counted until Reset.
 */
using SeldaVik.SpreadFlow.Direct3D11;
using SharpDX;
using System;
using System.Linq;

namespace SeldaVik.SpreadFlow.Direct3D11.Validators
{
    public class FrustumTestValidator : IDX11ObjectValidator
    {
        DX11RenderSettings settings;
        SharpDX.BoundingFrustum frustrum;
        public int Passed { get; set; }
        public int Failed { get; set; }

        public bool Enabled
        {
            get;
            set;
        }

        public void SetGlobalSettings(DX11RenderSettings settings)
        {
            this.settings = settings;
            // SetGlobalSettings must run before Validate, because the frustum is taken from these
            // matrices.
            frustrum.Matrix = settings.View * settings.NormalizedProjection;
        }

        public bool Validate(DX11ObjectRenderSettings obj)
        {
            // All eight corners are transformed, and the box is spanned by the results.
            var corners = obj.Geometry.BoundingBox.GetCorners();
            for (int i = 0; i < corners.Length; i++)
                corners[i] = Vector3.TransformCoordinate(corners[i], obj.WorldTransform);
            var box = BoundingBox.FromPoints(corners);

            // Contains returns Disjoint, Contains or Intersects; anything except Disjoint counts
            // as visible, so boxes that only cross the frustum are still drawn.
            bool b = this.frustrum.Contains(ref box) > 0;
            if (b)
            {
                Passed++;
                return b;
            }

            Failed++;
            return b;
        }

        public void Reset()
        {
            Passed = 0;
            Failed = 0;
        }
    }
}
