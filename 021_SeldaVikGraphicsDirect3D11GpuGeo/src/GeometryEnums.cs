/*
 * Enums naming the vertex and face attributes of GPU geometry, each given both as a single-value
 * enum and as a Flags enum so several attributes can share one mask.
 */
using System;

namespace SeldaVik.Graphics.Direct3D11.GpuGeometry   
{
    public enum GpuGeometryPrimitiveKind
    {
        Triangle,
        Quad
    }


    public enum GeometryVertexAttribute
    {
        /// <summary>
        /// Each value is the bit position of the matching flag in GeometryVertexAttributes, for
        /// example Center = 5 and 1 &lt;&lt; 5 = 0x20.
        /// </summary>
        Position = 0, 
        Normal = 1, 
        Texcoord = 2, 
        Color = 3,
        ObjectID = 4, 
        Center = 5, 
        Tangent = 6, 
        Binormal = 7,
        Weight = 8
    }

    [Flags()]
    public enum GeometryVertexAttributes
    {
        None = 0x0,
        Position = 0x1,  
        Normal = 0x2,  
        Texcoord = 0x4,  
        Color = 0x8,
        ObjectID = 0x10,  
        Center = 0x20,  
        Tangent = 0x40,  
        Binormal = 0x80,
        Weight = 0x100
    }




    public enum GeometryFaceAttribute
    {
        /// <summary>
        /// The implicit values 0, 1 and 2 are likewise the bit positions of the
        /// GeometryFaceAttributes flags.
        /// </summary>
        Index, 
        Generation, 
        Weight
    }

    [Flags()]
    public enum GeometryFaceAttributes
    {
        None = 0,
        Index = 0x1, 
        Generation = 0x2, 
        Weight = 0x4
    }
}
