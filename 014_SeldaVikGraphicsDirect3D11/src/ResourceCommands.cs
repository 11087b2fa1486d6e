/*
 * Defines the value types that describe buffers and render passes. These include flag sets for
 * clears, raw buffer reads and shader-stage bindings, and eight render target pointers. A vertex
 * read view holds its count either as a plain number or as a location tied to a GPU buffer. There
 * are also option enums for structured buffers, raw buffers and volumes.
 */
using SeldaVik.Core.Graphics;
using System;
using System.Runtime.InteropServices;

namespace SeldaVik.Graphics.Direct3D11
{
    [Flags]
    public enum ClearOptions : byte
    {
        None = 0,
        Depth = 1,
        Stencil = 2,
        ColorPerChannel = 4,
    }

    /// <summary>
    /// The enum is not marked Flags, but each value is a single bit. For example, Target0 | Target2
    /// gives 5, which selects targets 0 and 2. Bit N is named for target N, like field rtN.
    /// </summary>
    public enum RenderPassClearMask : byte
    {
        None = 0,
        Target0 = 1 << 0,
        Target1 = 1 << 1,
        Target2 = 1 << 2,
        Target3 = 1 << 3,
        Target4 = 1 << 4,
        Target5 = 1 << 5,
        Target6 = 1 << 6,
        Target7 = 1 << 7,
    }

    public struct RenderPassTargets
    {
        public IntPtr rt0;
        public IntPtr rt1;
        public IntPtr rt2;
        public IntPtr rt3;
        public IntPtr rt4;
        public IntPtr rt5;
        public IntPtr rt6;
        public IntPtr rt7;
    }

    [Flags]
    public enum RawBufferReadFlags : int
    {
        /// <summary>
        /// None takes the implicit value 0.
        /// </summary>
        None,
        VertexBuffer = 1 << 0,
        IndexBuffer = 1 << 1,
        ShaderView = 1 << 2,
        IndirectArgument = 1 << 3
    }

    public struct VertexBufferReadView
    {
        public SharpDX.Direct3D11.Buffer Buffer;
        public RawBufferReadView ShaderReadView;
        public VertexCounterView VertexCountView;
        public int VertexSize;

        public int FirstVertexLocation;
    }

    /// <summary>
    /// VertexCount and VertexCountLocation share offset 4, so writing one overwrites the other. For
    /// example, setting VertexCount to 36 and then reading VertexCountLocation gives 36.
    /// IsInGpuBuffer sits at offset 0 and the buffer reference at offset 8.
    /// </summary>
    [StructLayout(LayoutKind.Explicit)]
    public unsafe struct VertexCounterView
    {
        [FieldOffset(0)]
        public bool IsInGpuBuffer;
        [FieldOffset(4)]
        public int VertexCount;
        [FieldOffset(4)]
        public int VertexCountLocation;

        [FieldOffset(8)]
        public SharpDX.Direct3D11.Buffer DispatchBuffer;
    }

    public struct GpuArrayDescription
    {
        public int MaxElementCount;
        public StructuredBufferWriteViewOption WriteViewOption;
        public GpuArrayCounterKind CounterKind;
        public int ElementCount;
    }

    [Flags]
    public enum ResourceBindingStageFlags
    {
        None = 0,

        Vertex = 1 << 0,
        Hull = 1 << 1,
        Domain = 1 << 2,
        Geometry = 1 << 3,
        Pixel = 1 << 4,
        Compute = 1 << 5,

        /// <summary>
        /// BasicPipeline is 17 and AllPipeline is 31, while All is 63, with bits 0 to 5 set.
        /// AllPipeline already contains Vertex and Pixel, so OR-ing BasicPipeline into All adds
        /// nothing.
        /// </summary>
        BasicPipeline = Vertex | Pixel,
        AllPipeline = Vertex | Hull | Domain | Geometry | Pixel,
        All = BasicPipeline | AllPipeline | Compute,
    }

    public enum StructuredBufferWriteViewOption : int
    {
        Default = 0,
        Append = 1,
        Counter = 2,
    }

    public enum GpuArrayCounterKind : int
    {
        ElementCount = 0,
        FixedValue = 1,
        Uav = 2,
    }

    public enum RawBufferWriteMode : int
    {
        Readonly = 0,
        StreamOutput = 1,
        UnorderedView = 2,
    }

    public enum VolumeWriteMode : int
    {
        RenderTarget = 0,
        Compute = 1,
        Both = 2
    }
}
