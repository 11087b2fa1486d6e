/*
 * Describes geometry for native interop as plain structs of raw pointers. A GeometryView holds up
 * to eight vertex buffers and their strides in fixed named fields, plus an index buffer pointer
 * and an index format value. NativeDeviceResource tags a native shader pointer with its kind, a
 * name and an owner. Using named fields instead of arrays gives GeometryView a fixed sequence of
 * fields.
 */
using System;
using System.Runtime.InteropServices;

namespace SeldaVik.Graphics.Direct3D11.LowLevel
{
    /// <summary>
    /// Slot N's pointer is kept in field vbN, and SetVertexBuffer addresses these fields by number.
    /// </summary>
    public struct VertexBufferPointers
    {
        public IntPtr vb0;
        public IntPtr vb1;
        public IntPtr vb2;
        public IntPtr vb3;
        public IntPtr vb4;
        public IntPtr vb5;
        public IntPtr vb6;
        public IntPtr vb7;
    }

    public struct VertexBufferStrides
    {
        public int vb0;
        public int vb1;
        public int vb2;
        public int vb3;
        public int vb4;
        public int vb5;
        public int vb6;
        public int vb7;
    }

    public struct GeometryView
    {
        public SharpDX.Direct3D.PrimitiveTopology Topology;
        public int VertexBufferCount;
        public VertexBufferPointers VertexBuffers;
        public VertexBufferStrides Strides;

        public IntPtr IndexBuffer;
        /// <summary>
        /// Stored as an int, not a bool, so its size is fixed at four bytes.
        /// </summary>
        public int Index_Small_Format;

        /// <summary>
        /// Puts a vertex buffer and its byte stride in slot 0 to 7; other slots throw.
        /// </summary>
        public void SetVertexBuffer(int slot, IntPtr buffer, int stride)
        {
            // For example, SetVertexBuffer(2, p, 32) sets VertexBuffers.vb2 to p and Strides.vb2
            // to 32, while slot 8 or -1 throws before anything is written. VertexBufferCount is
            // not changed here.
            switch (slot)
            {
                case 0: VertexBuffers.vb0 = buffer; Strides.vb0 = stride; break;
                case 1: VertexBuffers.vb1 = buffer; Strides.vb1 = stride; break;
                case 2: VertexBuffers.vb2 = buffer; Strides.vb2 = stride; break;
                case 3: VertexBuffers.vb3 = buffer; Strides.vb3 = stride; break;
                case 4: VertexBuffers.vb4 = buffer; Strides.vb4 = stride; break;
                case 5: VertexBuffers.vb5 = buffer; Strides.vb5 = stride; break;
                case 6: VertexBuffers.vb6 = buffer; Strides.vb6 = stride; break;
                case 7: VertexBuffers.vb7 = buffer; Strides.vb7 = stride; break;
                default: throw new ArgumentOutOfRangeException(nameof(slot));
            }
        }
    }

    public enum NativeDeviceResourceKind : int
    {
        VertexShader,
        HullShader,
        DomainShader,
        GeometryShader,
        PixelShader,
        ComputeShader,
    }

    /// <summary>
    /// Links a native shader pointer to its kind, a display name and an owner id.
    /// </summary>
    public struct NativeDeviceResource
    {
        public string Name;
        public Guid OwnerId;
        public NativeDeviceResourceKind Kind;
        public IntPtr ResourcePointer;
    }
}
