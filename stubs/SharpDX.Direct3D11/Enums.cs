// Stand-in for SharpDX.Direct3D11 (the Direct3D 11 device stand-in, see README.md): the flags
// and modes of its descriptions, numbered as Direct3D 11 numbers them.
using System;

namespace SharpDX.Direct3D11
{
    /// <summary>
    /// Not every Direct3D 11 flag is named here: DeviceCreationFlags, for one, leaves out the
    /// values 4 and 8 that Direct3D 11 also defines, though a value cast from an int still keeps
    /// those bits.
    /// </summary>
    [Flags] public enum BindFlags { None = 0, VertexBuffer = 1, IndexBuffer = 2, ConstantBuffer = 4, ShaderResource = 8, StreamOutput = 16, RenderTarget = 32, DepthStencil = 64, UnorderedAccess = 128, Decoder = 512, VideoEncoder = 1024 }
    [Flags] public enum CpuAccessFlags { None = 0, Write = 0x10000, Read = 0x20000 }
    [Flags] public enum ResourceOptionFlags { None = 0, GenerateMipMaps = 1, Shared = 2, TextureCube = 4, DrawIndirectArguments = 16, BufferAllowRawViews = 32, BufferStructured = 64 }
    public enum ResourceUsage { Default = 0, Immutable = 1, Dynamic = 2, Staging = 3 }
    public enum MapMode { Read = 1, Write = 2, ReadWrite = 3, WriteDiscard = 4, WriteNoOverwrite = 5 }
    [Flags] public enum MapFlags { None = 0, DoNotWait = 0x100000 }
    [Flags] public enum DeviceCreationFlags { None = 0, SingleThreaded = 1, Debug = 2, BgraSupport = 32 }
    public enum InputClassification { PerVertexData = 0, PerInstanceData = 1 }
    public enum QueryType { Event = 0, Occlusion = 1, Timestamp = 2, TimestampDisjoint = 3, PipelineStatistics = 4, OcclusionPredicate = 5, StreamOutputStatistics = 6 }
    [Flags] public enum QueryFlags { None = 0, PredicateHint = 1 }
    public enum TextureAddressMode { Wrap = 1, Mirror = 2, Clamp = 3, Border = 4, MirrorOnce = 5 }
    public enum UnorderedAccessViewDimension { Unknown = 0, Buffer = 1, Texture1D = 2, Texture1DArray = 3, Texture2D = 4, Texture2DArray = 5, Texture3D = 8 }
    [Flags] public enum UnorderedAccessViewBufferFlags { None = 0, Raw = 1, Append = 2, Counter = 4 }
    [Flags] public enum ShaderResourceViewExtendedBufferFlags { None = 0, Raw = 1 }
    public enum RenderTargetViewDimension { Unknown = 0, Buffer = 1, Texture1D = 2, Texture1DArray = 3, Texture2D = 4, Texture2DArray = 5, Texture2DMultisampled = 6, Texture2DMultisampledArray = 7, Texture3D = 8 }
    public enum DepthStencilViewDimension { Unknown = 0, Texture1D = 1, Texture1DArray = 2, Texture2D = 3, Texture2DArray = 4, Texture2DMultisampled = 5, Texture2DMultisampledArray = 6 }
    [Flags] public enum DepthStencilViewFlags { None = 0, ReadOnlyDepth = 1, ReadOnlyStencil = 2 }
    [Flags] public enum DepthStencilClearFlags { Depth = 1, Stencil = 2 }
}
