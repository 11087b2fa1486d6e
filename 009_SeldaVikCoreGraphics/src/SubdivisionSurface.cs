/*
 * Describes a subdivision surface by topology, control point count, an index attribute and a list
 * of vertex attributes that can be looked up by kind and index; also gives the byte size of each
 * vertex attribute kind.
 */
namespace SeldaVik.Core.Graphics
{
    using System;
    using System.Linq;

    public class SubdivisionSurface
    {
        public readonly SubDivisionSurfaceTopology Topology;

        public readonly int ControlPointCount;

        private readonly VertexAttributeProperty[] vertexAttributes;

        private readonly IndexAttributeProperty indexAttribute;

        public SubdivisionSurface(
            SubDivisionSurfaceTopology topology,
            int controlPointCount,
            IndexAttributeProperty indexAttribute,
            params VertexAttributeProperty[] vertexAttributes)
        {
            this.Topology = topology;
            this.ControlPointCount = controlPointCount;
            // Copies the params array, so later changes to the caller's array do not reach this
            // surface.
            this.vertexAttributes = vertexAttributes.ToArray();
            this.indexAttribute = indexAttribute;
        }

        /// <summary>
        /// Linear search that returns the position of the first attribute whose kind and index both
        /// match, or -1 when none does; with duplicates, the earliest one wins.
        /// </summary>
        public int GetAttributeIndex(VertexAttributeKind attribute, int index)
        {
            for (int i = 0; i < this.vertexAttributes.Length; i++)
            {
                if (this.vertexAttributes[i].Attribute.Kind == attribute &&
                    this.vertexAttributes[i].Attribute.Index == index)
                {
                    return i;
                }
            }
            return -1;
        }

        public bool HasAttribute(VertexAttributeKind attribute, int index) =>
            this.GetAttributeIndex(attribute, index) > -1;

        public bool TryGetAttribute(VertexAttributeKind attribute, int index, out VertexAttributeProperty property)
        {
            int i = this.GetAttributeIndex(attribute, index);
            if (i > -1)
            {
                property = this.vertexAttributes[i];
                return true;
            }
            // On a miss the out value is the type's default, and only the return value tells a hit
            // from a miss.
            property = default(VertexAttributeProperty);
            return false;
        }
    }

    public static class VertexAttributeKindExtentions
    {
        /// <summary>
        /// Size in bytes of one element, taking each float component as 4 bytes; for example a
        /// float3 position is 3 × 4 = 12.
        /// </summary>
        public static int GetVertexSize(this VertexAttributeKind attribute)
        {
            switch (attribute)
            {
                case VertexAttributeKind.Position:
                case VertexAttributeKind.Normal:
                case VertexAttributeKind.Tangent:
                case VertexAttributeKind.Bitangent:
                    return 12; // float3
                case VertexAttributeKind.Color:
                    return 16; // float4
                case VertexAttributeKind.TextureCoordinate:
                    return 8; // float2
                case VertexAttributeKind.Weight:
                case VertexAttributeKind.ObjectID:
                    return 4; // float
                default:
                    // Any kind not listed above throws instead of returning a size.
                    throw new InvalidOperationException("Unknown attribute");
            }
        }
    }
}
