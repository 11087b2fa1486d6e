/*
 * Records what is known in advance about a primitive's geometry: its vertex and index counts, its
 * bounding box, both, or neither. The two Known flags say which nullable values are filled. The
 * counts stay null without PrimitiveCountKnown, and the box stays null without BoundingBoxKnown.
 */
using SharpDX;
using System;

namespace SeldaVik.Core.Graphics.Geometry
{
    public class PrimitiveInfo
    {
        bool primitiveCountKnown;
        bool boundingBoxKnown;
        int? verticesCount;
        int? indicesCount;
        BoundingBox? boundingBox;
        public bool PrimitiveCountKnown { get => primitiveCountKnown; }
        public bool BoundingBoxKnown { get => boundingBoxKnown; }
        public int? VerticesCount { get => verticesCount; }
        public int? IndicesCount { get => indicesCount; }
        public BoundingBox? BoundingBox { get => boundingBox; }

        /// <summary>
        /// Private, so an instance that knows nothing can only be obtained through Unknown.
        /// </summary>
        PrimitiveInfo()
        {
        }

        public PrimitiveInfo(int verticesCount, int indicesCount)
        {
            // Counts must be at least 1; a zero or negative count throws
            // ArgumentOutOfRangeException before any field is set.
            if (verticesCount <= 0)
                throw new ArgumentOutOfRangeException(nameof(verticesCount), "must be greater than 0");
            if (indicesCount <= 0)
                throw new ArgumentOutOfRangeException(nameof(indicesCount), "must be greater than 0");

            primitiveCountKnown = true;
            this.verticesCount = verticesCount;
            this.indicesCount = indicesCount;
            boundingBoxKnown = false;
        }

        public PrimitiveInfo(int verticesCount, int indicesCount, BoundingBox box)
        {
            if (verticesCount <= 0)
                throw new ArgumentOutOfRangeException(nameof(verticesCount), "must be greater than 0");
            if (indicesCount <= 0)
                throw new ArgumentOutOfRangeException(nameof(indicesCount), "must be greater than 0");

            primitiveCountKnown = true;
            this.verticesCount = verticesCount;
            this.indicesCount = indicesCount;
            boundingBoxKnown = true;
            boundingBox = box;
        }

        /// <summary>
        /// Box-only form: no count checks run and both counts remain null.
        /// </summary>
        public PrimitiveInfo(BoundingBox box)
        {
            primitiveCountKnown = false;
            boundingBoxKnown = true;
            boundingBox = box;
        }

        /// <summary>
        /// Builds a fresh instance on every access, with both flags false and all values null.
        /// </summary>
        public static PrimitiveInfo Unknown => new PrimitiveInfo() { primitiveCountKnown = false, boundingBoxKnown = false };
    }
}
