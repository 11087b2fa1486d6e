// Stand-in for SharpDX.Direct3D11 (see README.md): the descriptions that resources, views,
// states and queries are made from and keep.
using SharpDX.Direct3D;
using SharpDX.DXGI;
using SharpDX.Mathematics.Interop;

namespace SharpDX.Direct3D11
{
    public struct BufferDescription
    {
        public int SizeInBytes;
        public ResourceUsage Usage;
        public BindFlags BindFlags;
        public CpuAccessFlags CpuAccessFlags;
        public ResourceOptionFlags OptionFlags;
        public int StructureByteStride;
    }

    public struct Texture1DDescription
    {
        public int Width;
        public int MipLevels;
        public int ArraySize;
        public Format Format;
        public ResourceUsage Usage;
        public BindFlags BindFlags;
        public CpuAccessFlags CpuAccessFlags;
        public ResourceOptionFlags OptionFlags;
    }

    public struct Texture2DDescription
    {
        public int Width;
        public int Height;
        public int MipLevels;
        public int ArraySize;
        public Format Format;
        public SampleDescription SampleDescription;
        public ResourceUsage Usage;
        public BindFlags BindFlags;
        public CpuAccessFlags CpuAccessFlags;
        public ResourceOptionFlags OptionFlags;
    }

    public struct Texture3DDescription
    {
        public int Width;
        public int Height;
        public int Depth;
        public int MipLevels;
        public Format Format;
        public ResourceUsage Usage;
        public BindFlags BindFlags;
        public CpuAccessFlags CpuAccessFlags;
        public ResourceOptionFlags OptionFlags;
    }

    /// <summary>
    /// Each view dimension has its own field in this stub, so setting one leaves the others as they
    /// were; in SharpDX these sub-descriptions share the storage of one union, so writing one
    /// overwrites the rest.
    /// </summary>
    public struct ShaderResourceViewDescription
    {
        public struct Texture1DResource { public int MostDetailedMip; public int MipLevels; }
        public struct Texture1DArrayResource { public int MostDetailedMip; public int MipLevels; public int FirstArraySlice; public int ArraySize; }
        public struct Texture2DResource { public int MostDetailedMip; public int MipLevels; }
        public struct Texture2DArrayResource { public int MostDetailedMip; public int MipLevels; public int FirstArraySlice; public int ArraySize; }
        public struct Texture2DMultisampledArrayResource { public int FirstArraySlice; public int ArraySize; }
        public struct Texture3DResource { public int MostDetailedMip; public int MipLevels; }
        public struct ExtendedBufferResource { public int FirstElement; public int ElementCount; public ShaderResourceViewExtendedBufferFlags Flags; }

        public Format Format;
        public ShaderResourceViewDimension Dimension;
        public Texture1DResource Texture1D;
        public Texture1DArrayResource Texture1DArray;
        public Texture2DResource Texture2D;
        public Texture2DArrayResource Texture2DArray;
        public Texture2DMultisampledArrayResource Texture2DMSArray;
        public Texture3DResource Texture3D;
        public ExtendedBufferResource BufferEx;
        public struct BufferResource { public int FirstElement; public int ElementCount; public int ElementOffset; public int ElementWidth; }
        public BufferResource Buffer;
    }

    /// <summary>
    /// The per-dimension fields are kept apart here as well, unlike the overlapping union in
    /// SharpDX.
    /// </summary>
    public struct RenderTargetViewDescription
    {
        public struct Texture2DResource { public int MipSlice; }
        public struct Texture2DArrayResource { public int MipSlice; public int FirstArraySlice; public int ArraySize; }
        public struct Texture2DMultisampledArrayResource { public int FirstArraySlice; public int ArraySize; }
        public struct Texture3DResource { public int MipSlice; public int FirstDepthSlice; public int DepthSliceCount; }

        public Format Format;
        public RenderTargetViewDimension Dimension;
        public Texture2DResource Texture2D;
        public Texture2DArrayResource Texture2DArray;
        public Texture2DMultisampledArrayResource Texture2DMSArray;
        public Texture3DResource Texture3D;
    }

    /// <summary>
    /// The per-dimension fields are kept apart here as well, unlike the overlapping union in
    /// SharpDX.
    /// </summary>
    public struct DepthStencilViewDescription
    {
        public struct Texture2DResource { public int MipSlice; }
        public struct Texture2DArrayResource { public int MipSlice; public int FirstArraySlice; public int ArraySize; }
        public struct Texture2DMultisampledArrayResource { public int FirstArraySlice; public int ArraySize; }

        public Format Format;
        public DepthStencilViewDimension Dimension;
        public DepthStencilViewFlags Flags;
        public Texture2DResource Texture2D;
        public Texture2DArrayResource Texture2DArray;
        public Texture2DMultisampledArrayResource Texture2DMSArray;
    }

    /// <summary>
    /// The per-dimension fields are kept apart here as well, unlike the overlapping union in
    /// SharpDX.
    /// </summary>
    public struct UnorderedAccessViewDescription
    {
        public struct BufferResource { public int FirstElement; public int ElementCount; public UnorderedAccessViewBufferFlags Flags; }
        public struct Texture2DResource { public int MipSlice; }
        public struct Texture3DResource { public int MipSlice; public int FirstWSlice; public int WSize; }

        public Format Format;
        public UnorderedAccessViewDimension Dimension;
        public BufferResource Buffer;
        public Texture2DResource Texture2D;
        public Texture3DResource Texture3D;
    }

    public struct VertexBufferBinding
    {
        public VertexBufferBinding(Buffer buffer, int stride, int offset)
        {
            Buffer = buffer; Stride = stride; Offset = offset;
        }

        public Buffer Buffer;
        public int Stride;
        public int Offset;
    }

    /// <summary>A stream output target (no caller makes one: they clear the targets with null).</summary>
    public struct StreamOutputBufferBinding
    {
    }

    public struct InputElement : System.IEquatable<InputElement>
    {
        /// <summary>An offset that follows the previous element of the slot.</summary>
        public const int AppendAligned = -1;

        /// <summary>Per-vertex data following the previous element of the slot.</summary>
        public InputElement(string name, int index, Format format, int slot) : this(name, index, format, AppendAligned, slot)
        {
        }

        /// <summary>Per-vertex data: classification PerVertexData, step rate 0.</summary>
        public InputElement(string name, int index, Format format, int offset, int slot)
        {
            SemanticName = name; SemanticIndex = index; Format = format; AlignedByteOffset = offset; Slot = slot;
            Classification = InputClassification.PerVertexData; InstanceDataStepRate = 0;
        }

        public InputElement(string name, int index, Format format, int offset, int slot, InputClassification slotClass, int stepRate)
        {
            SemanticName = name; SemanticIndex = index; Format = format; AlignedByteOffset = offset; Slot = slot;
            Classification = slotClass; InstanceDataStepRate = stepRate;
        }

        public string SemanticName;
        public int SemanticIndex;
        public Format Format;
        public int AlignedByteOffset;
        public int Slot;
        public InputClassification Classification;
        public int InstanceDataStepRate;

        public bool Equals(InputElement other)
        {
            return SemanticName == other.SemanticName && SemanticIndex == other.SemanticIndex && Format == other.Format
                && AlignedByteOffset == other.AlignedByteOffset && Slot == other.Slot && Classification == other.Classification
                && InstanceDataStepRate == other.InstanceDataStepRate;
        }

        public override bool Equals(object obj) { return obj is InputElement && Equals((InputElement)obj); }

        public override int GetHashCode() { return (SemanticName ?? "").GetHashCode() ^ SemanticIndex ^ (int)Format ^ AlignedByteOffset ^ (Slot << 8); }

        public static bool operator ==(InputElement left, InputElement right) { return left.Equals(right); }

        public static bool operator !=(InputElement left, InputElement right) { return !left.Equals(right); }
    }

    public struct QueryDescription
    {
        public QueryType Type;
        public QueryFlags Flags;
    }

    public struct QueryDataTimestampDisjoint
    {
        public long Frequency;
        public RawBool Disjoint;
    }

    public struct QueryDataPipelineStatistics
    {
        public long IAVerticeCount, IAPrimitiveCount, VSInvocationCount, GSInvocationCount, GSPrimitiveCount,
            CInvocationCount, CPrimitiveCount, PSInvocationCount, HSInvocationCount, DSInvocationCount, CSInvocationCount;
    }

    public struct StreamOutputStatistics
    {
        public long NumPrimitivesWritten;
        public long PrimitivesStorageNeeded;
    }

    public struct SamplerStateDescription
    {
        public Filter Filter;
        public float MipLodBias;
        public int MaximumAnisotropy;
        public Comparison ComparisonFunction;
        public float MinimumLod;
        public float MaximumLod;
        public TextureAddressMode AddressU;
        public TextureAddressMode AddressV;
        public TextureAddressMode AddressW;
        public RawColor4 BorderColor;
    }
}
