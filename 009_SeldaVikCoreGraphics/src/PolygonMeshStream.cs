/*
 * Describes vertex attribute streams: each property pairs an attribute, identified by a kind and
 * an index, with a raw pointer to its data.
 */
using System;

namespace SeldaVik.Core.Graphics
{
    public struct VertexAttributeProperty
    {        
        public VertexAttribute Attribute;
        public IntPtr DataPointer;        
    }

    public struct VertexAttribute
    {
        public VertexAttributeKind Kind;
        public int Index;        
    }

    public enum VertexAttributeKind
    {
        Position,
        Normal,
        TextureCoordinate,
        Tangent,
        Bitangent,
        Color,
        Weight,
        ObjectID
    }
}
