/*
 * Holds an optional bounding box as a flag plus a value, built either from a nullable box or from
 * a geometry.
 */
using FeralTic.DX11;
using SharpDX;

namespace SeldaVik.Core.DX11
{
    public class ObjectBoundingBox
    {
        private readonly BoundingBox boundingBox;
        private readonly bool hasBoundingBox;

        public bool HasBoundingBox { get { return this.hasBoundingBox; } }
        public BoundingBox BoundingBox { get { return this.boundingBox; } }

        public ObjectBoundingBox(BoundingBox? boundingBox)
        {
            if (boundingBox.HasValue)
            {
                this.hasBoundingBox = true;
                this.boundingBox = boundingBox.Value;
            }
            else
            {
                // With no box, BoundingBox stays at its default value, so check HasBoundingBox
                // first.
                this.hasBoundingBox = false;
            }
        }

        public ObjectBoundingBox(IDxGeometry geometry)
        {
            // A null geometry counts as having no box. Otherwise both the flag and the box are
            // copied from the geometry as they are.
            if (geometry == null)
            {
                this.hasBoundingBox = false;
                return;
            }
            this.hasBoundingBox = geometry.HasBoundingBox;
            this.boundingBox = geometry.BoundingBox;
        }
    }
}
