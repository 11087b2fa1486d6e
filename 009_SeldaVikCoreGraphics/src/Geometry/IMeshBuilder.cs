/*
 * Declares callback-based geometry builder contracts: instead of returning buffers, a builder
 * pushes each vertex and each primitive into delegates the caller supplies. Triangle builders emit
 * a position, normal and texture coordinate per vertex and Int3 index triples, and the descriptor
 * variant also reports PrimitiveInfo. Line builders emit positions and index pairs, and strip
 * builders emit two vectors and a float per vertex plus an index array per strip.
 */
using SeldaVik.Core;
using System;

namespace SeldaVik.Core.Graphics.Geometry
{
    using Vector2 = SharpDX.Vector2;
    using Vector3 = SharpDX.Vector3;
    using Int3 = SharpDX.Int3;

    public interface IGeometryBuilder
    {        
        void Construct(
            Action<Vector3, Vector3, Vector2> appendVertex,
            Action<Int3> appendTriangle);
    }

    
    public interface IGeometryBuilder<TDescriptor>
        where TDescriptor : PrimitiveDescriptorBase
    {
        PrimitiveInfo GetPrimitiveInfo(TDescriptor descriptor);            

        void Construct(
            TDescriptor descriptor,
            Action<Vector3, Vector3, Vector2> appendVertex,
            Action<Int3> appendTriangle);
    }    

    public interface IGeometryLineBuilder<TDescriptor>
        where TDescriptor : PrimitiveDescriptorBase
    {
        void Construct(
            TDescriptor descriptor,
            Action<Vector3> appendVertex,
            Action<int,int> appendSegment);
    }
    
    public interface IGeometryLineStripBuilder<TDescriptor>
        where TDescriptor : PrimitiveDescriptorBase
    {
        void Construct(
            TDescriptor descriptor,            
            Action<Vector3, Vector3, float> appendVertex,
            Action<int[]> appendStrip);
    }    
}
