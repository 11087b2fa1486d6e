/*
 * Lets through draws whose world-space bounding box lies at least partly inside the configured
 * bounding sphere.
 */
using SeldaVik.SpreadFlow.Direct3D11;
using SharpDX;
using System;
using System.Linq;

namespace SeldaVik.SpreadFlow.Direct3D11.Validators
{
    public class WithinSphereValidator : IDX11ObjectValidator
    {
        DX11RenderSettings settings;

        public bool Enabled
        {
            get;
            set;
        }

        public BoundingSphere BoundingSphere;

        public void SetGlobalSettings(DX11RenderSettings settings)
        {
            this.settings = settings;
        }

        public bool Validate(DX11ObjectRenderSettings obj)
        {
            var tr = obj.WorldTransform;

            // The local box is transformed corner by corner and spanned again, because a rotation
            // can make the axis-aligned box larger.
            var box = obj.Geometry.BoundingBox;
            var corners = box.GetCorners();
            for (int i = 0; i < corners.Length; i++)
            {
                corners[i] = Vector3.TransformCoordinate(corners[i], tr);
            }
            box = BoundingBox.FromPoints(corners);

            // Any result other than Disjoint passes, so boxes crossing the sphere's surface are
            // drawn.
            return BoundingSphere.Contains(ref box) > 0;
        }

        public void Reset()
        {
            
        }
    }
}
