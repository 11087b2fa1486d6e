using SeldaVik.Core.Attributes;
using SeldaVik.Core.Graphics;
using SeldaVik.Core.Maths;
using SharpDX.Direct3D11;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;


namespace SeldaVik.Graphics.Direct3D11
{
    /// <summary>
    /// Describes an index buffer for drawing, with an optional raw shader view of the same buffer.
    /// </summary>
    public struct IndexBufferReadView
    {
        public SharpDX.Direct3D11.Buffer Buffer;
        public RawBufferReadView ShaderReadView;
        public IndexCounterView IndicesView;
        /// <summary>
        /// When true, indices are 32-bit; when false, they are 16-bit.
        /// </summary>
        public bool LargeIndexFormat;
        public int FirstIndexLocation;
    }

    /// <summary>
    /// IndexCount and IndexCountLocation share offset 4. IsInGpuBuffer decides which meaning
    /// applies, so writing one overwrites the other.
    /// </summary>
    [StructLayout(LayoutKind.Explicit)]
    public unsafe struct IndexCounterView
    {
        [FieldOffset(0)]
        public bool IsInGpuBuffer;
        [FieldOffset(4)]
        public int IndexCount;
        [FieldOffset(4)]
        public int IndexCountLocation;

        /// <summary>
        /// A reference field at offset 8 keeps 8-byte alignment on 64-bit. It must not overlap the
        /// value fields.
        /// </summary>
        [FieldOffset(8)]
        public SharpDX.Direct3D11.Buffer DispatchBuffer;
    }

    public enum GeometryLayoutType : int
    {
        Preset,
        Custom
    }

    /// <summary>
    /// The space in which normals are expressed.
    /// </summary>
    public enum NormalSpace : int
    {
        Object,
        World,
        View
    }

    /// <remarks>The mesh processing utility functions are provided for offline mesh processing 
    /// scenarios, such as preparing geometry data for rendering, physics, or editing workflows. These functions 
    /// operate on raw geometry data provided by the caller and may require specific flags or memory layouts to ensure 
    /// successful execution. The class is not intended for use in environments where mesh processing must be performed 
    /// in real time or within performance-critical rendering loops.</remarks>
    public static unsafe class MeshProcUtils
    {
        /// <summary>
        /// Native library name without an extension. The process must be 64-bit to load it.
        /// </summary>
        private const string DLLPATH = "DirectXMeshLib_x64";

        /// <summary>
        /// Flags that influence how normals are calculated when processing mesh geometry.
        /// </summary>
        /// <remarks>These flags can be combined using bitwise operations to specify multiple options for
        /// normal calculation. The chosen flags affect the mathematical method and interpretation of winding order used
        /// when generating normals for a mesh. For more information, see the DirectXMesh documentation on flag
        /// parameters for the ComputeNormals function.</remarks>
        [Flags]
        public enum NormalsFlags
        {
            /// <summary>
            /// Zero, so it is the default when no weighting flag is set.
            /// </summary>
            Angle = 0x0,


            /// <summary>
            /// Weights each face’s vertex normal contribution by the face area
            /// </summary>
            Area = 0x1,


            /// <summary>
            /// Does not weight the face’s contribution per vertex normal when computing the average. 
            /// <br/> This can be used to mimic what was the default in DirectX SDK’s D3DXComputeNormals and D3DX10ComputeNormals functions.
            /// </summary>
            NoWeight = 0x2,


            /// <summary>
            /// Indicates the vertex ordering for a face is clockwise vs. the default counter-clockwise.
            /// </summary>
            ClockWise = 0x4,
        }

        /// <summary>
        /// Returns the native result code; negative values are failures. All pointers must stay
        /// pinned during the call. Each vertex array holds nVerts elements, and indices hold 3 *
        /// nFaces entries.
        /// </summary>
        [DllImport(DLLPATH, EntryPoint = "ComputeTangentFrame")]
        public static extern int
            ComputeTangentFrame(
                IntPtr indices,                         // List of primitive connectivity
                int nFaces,                             // Count of triangles in the index list
                IntPtr positions,                       // Array of positions
                IntPtr normals,                         // Array of normals
                IntPtr texcoords,                       // Array of texture coordinates                 
                int nVerts,                             // Count of elements in the positions, normals, and texcoords arrays
                IntPtr tangents,                        // Output array of tangents to generate
                IntPtr bitangents                       // Output array of bitangents to generate
            );

        /// <summary>
        /// Fills normals with nVerts entries. flags takes NormalsFlags values cast to int.
        /// </summary>
        [DllImport(DLLPATH, EntryPoint = "ComputeNormals")]
        public static extern int
            ComputeNormals(
                IntPtr indices,                      // Primitive connectivity
                int nFaces,                          // Count of faces in the connectivity array
                IntPtr positions,                    // Array of positions
                int flags,                           // Weights vs. none, angle vs. area, clockwise vs counter-clockwise. Can be 0 for default behavior.
                IntPtr normals                       // Output array pointer of normals to generate
            );
    }
}
