// Stand-in for SharpDX.Direct3D11 (see README.md): the context copies, updates, maps and unmaps
// the bytes that resources keep; setting state and drawing do nothing more, as nothing renders here.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.InteropServices;
using SharpDX.DXGI;
using SharpDX.Mathematics.Interop;

namespace SharpDX.Direct3D11
{
    public class CommonShaderStage
    {
        public void SetShaderResources(int startSlot, params ShaderResourceView[] shaderResourceViews) { }

        public void SetShaderResources(int startSlot, int count, ShaderResourceView[] shaderResourceViews) { }

        public void SetShaderResources(int startSlot, int count, ComArray<ShaderResourceView> shaderResourceViews) { }

        public void SetShaderResource(int slot, ShaderResourceView shaderResourceView) { }

        public void SetConstantBuffer(int slot, Buffer constantBuffer) { }

        public void SetConstantBuffers(int startSlot, params Buffer[] constantBuffers) { }

        public void SetSampler(int slot, SamplerState sampler) { }
    }

    public class CommonShaderStage<T> : CommonShaderStage where T : class
    {
        public void Set(T shader) { }
    }

    public class VertexShaderStage : CommonShaderStage<VertexShader> { }
    public class HullShaderStage : CommonShaderStage<HullShader> { }
    public class DomainShaderStage : CommonShaderStage<DomainShader> { }
    public class GeometryShaderStage : CommonShaderStage<GeometryShader> { }
    public class PixelShaderStage : CommonShaderStage<PixelShader> { }

    public class ComputeShaderStage : CommonShaderStage<ComputeShader>
    {
        /// <summary>
        /// The initial counts are ignored in this stub, so views bound here keep their hidden
        /// counters; D3D11 sets the counter of each append or counter view whose count is not -1.
        /// </summary>
        public void SetUnorderedAccessViews(int startSlot, UnorderedAccessView[] unorderedAccessViews, int[] uavInitialCounts) { }

        public void SetUnorderedAccessView(int slot, UnorderedAccessView unorderedAccessView)
        {
            SetUnorderedAccessView(slot, unorderedAccessView, -1);
        }

        /// <summary>An initial count other than -1 sets the hidden counter of an append or counter view.</summary>
        public void SetUnorderedAccessView(int slot, UnorderedAccessView unorderedAccessView, int uavInitialCount)
        {
            // Only the counter changes: this stub binds no view to the slot, while D3D11 binds the
            // view to the compute stage at that slot.
            if (unorderedAccessView != null && uavInitialCount != -1) unorderedAccessView.Counter = uavInitialCount;
        }
    }

    public class InputAssemblerStage
    {
        public InputLayout InputLayout { get; set; }

        public SharpDX.Direct3D.PrimitiveTopology PrimitiveTopology { get; set; }

        public void SetVertexBuffers(int firstSlot, params VertexBufferBinding[] vertexBufferBindings) { }
    }

    /// <summary>Stream output targets: setting them does nothing more (nothing is drawn).</summary>
    public class StreamOutputStage
    {
        public void SetTarget(Buffer buffer, int offsets) { }

        public void SetTargets(StreamOutputBufferBinding[] bufferBindings) { }
    }

    public class RasterizerStage
    {
        private RawViewportF viewport;

        public RasterizerState State { get; set; }

        public void SetViewport(RawViewportF viewport) { this.viewport = viewport; }

        /// <summary>The viewport last set, as ViewportF, Viewport or RawViewportF.</summary>
        public T[] GetViewports<T>() where T : struct
        {
            object value = viewport;
            if (typeof(T) == typeof(ViewportF))
                value = new ViewportF(viewport.X, viewport.Y, viewport.Width, viewport.Height, viewport.MinDepth, viewport.MaxDepth);
            else if (typeof(T) == typeof(Viewport))
                value = new Viewport((int)viewport.X, (int)viewport.Y, (int)viewport.Width, (int)viewport.Height, viewport.MinDepth, viewport.MaxDepth);
            // This gives a one-element array even when no viewport was set, and that element is
            // then all zeros; D3D11 reports only the viewports that are bound. The Viewport form
            // truncates each float, so an X of 10.7 becomes 10.
            return new[] { (T)value };
        }

        public void SetScissorRectangles<T>(params T[] scissorRectangles) where T : struct { }
    }

    public class OutputMergerStage
    {
        public void SetRenderTargets(DepthStencilView depthStencilView, params RenderTargetView[] renderTargetViews) { }

        public void SetTargets(DepthStencilView depthStencilView, params RenderTargetView[] renderTargetViews) { }

        public void SetTargets(RenderTargetView renderTargetView, int startSlot, UnorderedAccessView[] unorderedAccessViews, int[] uavInitialCounts) { }

        /// <summary>Views bound from startSlot on (as SetUnorderedAccessViews) next to the depth view and render targets.</summary>
        public void SetTargets(DepthStencilView depthStencilView, int startSlot, UnorderedAccessView[] unorderedAccessViews, int[] uavInitialCounts, params RenderTargetView[] renderTargetViews)
        {
            SetUnorderedAccessViews(startSlot, unorderedAccessViews, uavInitialCounts);
        }

        /// <summary>Views bound from startSlot on (as SetUnorderedAccessViews) next to the render targets.</summary>
        public void SetTargets(int startSlot, UnorderedAccessView[] unorderedAccessViews, int[] uavInitialCounts, params RenderTargetView[] renderTargetViews)
        {
            SetUnorderedAccessViews(startSlot, unorderedAccessViews, uavInitialCounts);
        }

        public void SetBlendState(BlendState blendState, RawColor4? blendFactor = null, int sampleMask = -1) { }

        public void SetDepthStencilState(DepthStencilState depthStencilState, int stencilReference = 0)
        {
            DepthStencilReference = stencilReference;
        }

        public int DepthStencilReference { get; set; }

        public void SetUnorderedAccessView(int slot, UnorderedAccessView unorderedAccessView)
        {
            SetUnorderedAccessView(slot, unorderedAccessView, -1);
        }

        public void SetUnorderedAccessView(int slot, UnorderedAccessView unorderedAccessView, int uavInitialCount)
        {
            // Only the counter changes: this stub binds no view to the slot, while D3D11 binds it
            // for the pixel stage at that slot.
            if (unorderedAccessView != null && uavInitialCount != -1) unorderedAccessView.Counter = uavInitialCount;
        }

        /// <summary>Views bound from startSlot on; each initial count other than -1 sets that view's hidden counter.</summary>
        public void SetUnorderedAccessViews(int startSlot, UnorderedAccessView[] unorderedAccessViews, int[] uavInitialCounts)
        {
            // In this stub a null uavInitialCounts array throws, where D3D11 accepts null counts.
            // Each view takes the count at its own index.
            for (int i = 0; i < unorderedAccessViews.Length; i++)
                SetUnorderedAccessView(startSlot + i, unorderedAccessViews[i], uavInitialCounts[i]);
        }
    }

    public class DeviceContext : DeviceChild
    {
        private readonly Dictionary<Tuple<Resource, int>, GCHandle> mapped;

        internal DeviceContext(Device device) : base(device)
        {
            mapped = new Dictionary<Tuple<Resource, int>, GCHandle>();
        }

        /// <summary>Wraps the context a pointer stands for: both share what is mapped.</summary>
        public DeviceContext(IntPtr nativePointer) : base(nativePointer)
        {
            mapped = Original<DeviceContext>().mapped;
        }

        public VertexShaderStage VertexShader { get; } = new VertexShaderStage();
        public HullShaderStage HullShader { get; } = new HullShaderStage();
        public DomainShaderStage DomainShader { get; } = new DomainShaderStage();
        public GeometryShaderStage GeometryShader { get; } = new GeometryShaderStage();
        public PixelShaderStage PixelShader { get; } = new PixelShaderStage();
        public ComputeShaderStage ComputeShader { get; } = new ComputeShaderStage();
        public OutputMergerStage OutputMerger { get; } = new OutputMergerStage();
        public InputAssemblerStage InputAssembler { get; } = new InputAssemblerStage();
        public StreamOutputStage StreamOutput { get; } = new StreamOutputStage();
        public RasterizerStage Rasterizer { get; } = new RasterizerStage();

        public void Draw(int vertexCount, int startVertexLocation) { }
        public void DrawIndexed(int indexCount, int startIndexLocation, int baseVertexLocation) { }
        public void DrawInstanced(int vertexCountPerInstance, int instanceCount, int startVertexLocation, int startInstanceLocation) { }
        public void DrawIndexedInstanced(int indexCountPerInstance, int instanceCount, int startIndexLocation, int baseVertexLocation, int startInstanceLocation) { }
        public void DrawInstancedIndirect(Buffer bufferForArgs, int alignedByteOffsetForArgs) { }
        public void DrawIndexedInstancedIndirect(Buffer bufferForArgs, int alignedByteOffsetForArgs) { }
        public void Dispatch(int threadGroupCountX, int threadGroupCountY, int threadGroupCountZ) { }
        public void DispatchIndirect(Buffer bufferForArgs, int alignedByteOffsetForArgs) { }

        /// <summary>Mips are made by the GPU; here the levels keep their bytes.</summary>
        public void GenerateMips(ShaderResourceView shaderResourceView) { }

        /// <summary>Fills the view's subresources with the colour, in the formats a pixel can be packed to here.</summary>
        public void ClearRenderTargetView(RenderTargetView renderTargetView, RawColor4 color)
        {
            var format = renderTargetView.Description.Format != Format.Unknown ? renderTargetView.Description.Format : renderTargetView.Resource.Format;
            // The colour is packed by format alone and handed to the resource's Fill, and the
            // view's mip and array ranges play no part; D3D11 clears only the subresources the
            // view covers.
            renderTargetView.Resource.Fill(Pack(format, color.R, color.G, color.B, color.A));
        }

        public void ClearDepthStencilView(DepthStencilView depthStencilView, DepthStencilClearFlags clearFlags, float depth, byte stencil)
        {
            var resource = depthStencilView.Resource;
            switch (resource.Format)
            {
                case Format.R32_Typeless:
                case Format.D32_Float:
                    if ((clearFlags & DepthStencilClearFlags.Depth) != 0) resource.Fill(BitConverter.GetBytes(depth));
                    break;
                case Format.R24G8_Typeless:
                case Format.D24_UNorm_S8_UInt:
                    // Depth and stencil are both written whatever clearFlags holds, where D3D11
                    // writes only the flagged parts. For example, a depth of 0.5 with stencil 3
                    // gives 0x7FFFFF in the low 24 bits and 0x03 in the top byte.
                    resource.Fill(BitConverter.GetBytes((uint)(Math.Min(Math.Max(depth, 0f), 1f) * 0xFFFFFF) | ((uint)stencil << 24)));
                    break;
                case Format.R16_Typeless:
                case Format.D16_UNorm:
                    if ((clearFlags & DepthStencilClearFlags.Depth) != 0) resource.Fill(BitConverter.GetBytes((ushort)(Math.Min(Math.Max(depth, 0f), 1f) * 0xFFFF)));
                    break;
            }
        }

        /// <summary>Buffers take the first value in every 32-bit word; textures take the four values as their format packs them.</summary>
        public void ClearUnorderedAccessView(UnorderedAccessView unorderedAccessView, RawInt4 values)
        {
            var resource = unorderedAccessView.Resource;
            if (resource is Buffer) resource.Fill(BitConverter.GetBytes(values.X));
            else resource.Fill(Pack(resource.Format, values.X, values.Y, values.Z, values.W));
        }

        public void ClearUnorderedAccessView(UnorderedAccessView unorderedAccessView, RawVector4 values)
        {
            var resource = unorderedAccessView.Resource;
            if (resource is Buffer) resource.Fill(BitConverter.GetBytes(values.X));
            else resource.Fill(Pack(resource.Format, values.X, values.Y, values.Z, values.W));
        }

        private static byte[] Pack(Format format, float r, float g, float b, float a)
        {
            Func<float, byte> unorm = v => (byte)Math.Round(Math.Min(Math.Max(v, 0f), 1f) * 255f);
            switch (format)
            {
                case Format.R32G32B32A32_Float:
                case Format.R32G32B32A32_Typeless:
                    var bytes = new byte[16];
                    System.Buffer.BlockCopy(new[] { r, g, b, a }, 0, bytes, 0, 16);
                    return bytes;
                case Format.R32_Float:
                    return BitConverter.GetBytes(r);
                case Format.R8G8B8A8_UNorm:
                case Format.R8G8B8A8_UNorm_SRgb:
                case Format.R8G8B8A8_Typeless:
                    return new[] { unorm(r), unorm(g), unorm(b), unorm(a) };
                case Format.B8G8R8A8_UNorm:
                case Format.B8G8R8A8_UNorm_SRgb:
                case Format.B8G8R8A8_Typeless:
                    return new[] { unorm(b), unorm(g), unorm(r), unorm(a) };
                case Format.R8_UNorm:
                    return new[] { unorm(r) };
                case Format.R32_UInt:
                case Format.R32_SInt:
                    return BitConverter.GetBytes((int)r);
                default:
                    return null;
            }
        }

        /// <summary>The view's hidden counter, as a 32-bit value at the byte offset.</summary>
        public void CopyStructureCount(Buffer destinationBuffer, int destinationAlignedByteOffset, UnorderedAccessView sourceView)
        {
            var bytes = BitConverter.GetBytes(sourceView.Counter);
            System.Buffer.BlockCopy(bytes, 0, destinationBuffer.Subresources[0], destinationAlignedByteOffset, 4);
        }

        /// <summary>Samples are not kept apart here, so resolving copies the subresource.</summary>
        public void ResolveSubresource(Resource source, int sourceSubresource, Resource destination, int destinationSubresource, Format format)
        {
            CopySubresourceRegion(source, sourceSubresource, null, destination, destinationSubresource, 0, 0, 0);
        }

        /// <summary>Copies a box of the source subresource (all of it when null) to a point of the destination's.</summary>
        public void CopySubresourceRegion(Resource source, int sourceSubresource, ResourceRegion? sourceRegion, Resource destination, int destinationSubResource, int dstX = 0, int dstY = 0, int dstZ = 0)
        {
            var region = sourceRegion ?? source.FullRegion(sourceSubresource);
            var bytes = source.Subresources[sourceSubresource];
            var handle = GCHandle.Alloc(bytes, GCHandleType.Pinned);
            try
            {
                var element = source.BytesPerElement;
                var start = handle.AddrOfPinnedObject() + region.Front * source.DepthPitches[sourceSubresource]
                    + region.Top * source.RowPitches[sourceSubresource] + region.Left * element;
                destination.WriteRegion(destinationSubResource, start, source.RowPitches[sourceSubresource], source.DepthPitches[sourceSubresource],
                    new ResourceRegion(dstX, dstY, dstZ, dstX + region.Right - region.Left, dstY + region.Bottom - region.Top, dstZ + region.Back - region.Front));
            }
            finally
            {
                handle.Free();
            }
        }

        public void UpdateSubresource<T>(ref T data, Resource resource, int subresource = 0, int rowPitch = 0, int depthPitch = 0, ResourceRegion? region = null) where T : struct
        {
            UpdateSubresource(new[] { data }, resource, subresource, rowPitch, depthPitch, region);
        }

        /// <summary>Writes the data into a box of the subresource (all of it when null); a pitch of 0 means rows packed.</summary>
        public void UpdateSubresource<T>(T[] data, Resource resource, int subresource = 0, int rowPitch = 0, int depthPitch = 0, ResourceRegion? region = null) where T : struct
        {
            var handle = GCHandle.Alloc(data, GCHandleType.Pinned);
            try
            {
                var box = region ?? resource.FullRegion(subresource);
                var size = Utilities.SizeOf<T>() * data.Length;
                if (rowPitch == 0) rowPitch = (box.Right - box.Left) * resource.BytesPerElement;
                if (depthPitch == 0) depthPitch = rowPitch * (box.Bottom - box.Top);
                resource.WriteRegion(subresource, handle.AddrOfPinnedObject(), rowPitch, depthPitch, box, size);
            }
            finally
            {
                handle.Free();
            }
        }

        /// <summary>
        /// This does nothing, so the viewport, input layout, topology, rasterizer state and stencil
        /// reference kept on the stages stay as set; D3D11 resets all pipeline state.
        /// </summary>
        public void ClearState() { }

        public void Flush() { }

        public void Begin(Asynchronous asyncObj) { }

        /// <summary>A timestamp query records the time (Stopwatch ticks) at its End.</summary>
        public void End(Asynchronous asyncObj)
        {
            var query = asyncObj as Query;
            if (query != null && query.Description.Type == QueryType.Timestamp)
                query.Timestamp = Stopwatch.GetTimestamp();
        }

        /// <summary>Queries finish at once: no GPU work is ever pending.</summary>
        public bool IsDataAvailable(Asynchronous asyncObj) { return true; }

        /// <summary>
        /// A timestamp answers the time recorded at its End, a disjoint query the Stopwatch
        /// frequency and not disjoint; occlusion and pipeline statistics count nothing, as nothing is
        /// drawn, so they answer zero.
        /// </summary>
        public T GetData<T>(Asynchronous data) where T : struct
        {
            var query = data as Query;
            if (query != null && query.Description.Type == QueryType.Timestamp && typeof(T) == typeof(long))
                return (T)(object)query.Timestamp;
            if (query != null && query.Description.Type == QueryType.TimestampDisjoint && typeof(T) == typeof(QueryDataTimestampDisjoint))
                return (T)(object)new QueryDataTimestampDisjoint { Frequency = Stopwatch.Frequency, Disjoint = false };
            return default(T);
        }

        public void CopyResource(Resource source, Resource destination)
        {
            // Resources that do not match are copied only as far as both reach, by subresource
            // count and by byte length, whereas D3D11 requires source and destination to match.
            for (var i = 0; i < source.Subresources.Length && i < destination.Subresources.Length; i++)
            {
                System.Buffer.BlockCopy(source.Subresources[i], 0, destination.Subresources[i], 0,
                    Math.Min(source.Subresources[i].Length, destination.Subresources[i].Length));
            }
        }

        public DataBox MapSubresource(Buffer resource, MapMode mode, MapFlags flags, out DataStream stream)
        {
            return MapSubresource(resource, 0, mode, flags, out stream);
        }

        /// <summary>Pins the subresource's bytes until it is unmapped; a discarding write clears them first.</summary>
        public DataBox MapSubresource(Resource resource, int subresource, MapMode mode, MapFlags flags, out DataStream stream)
        {
            var bytes = resource.Subresources[subresource];
            // Discarded bytes are zeroed here; D3D11 hands out memory whose contents are
            // undefined, so code must not rely on these zeros.
            if (mode == MapMode.WriteDiscard) Array.Clear(bytes, 0, bytes.Length);
            var key = Tuple.Create(resource, subresource);
            GCHandle handle;
            if (!mapped.TryGetValue(key, out handle))
            {
                handle = GCHandle.Alloc(bytes, GCHandleType.Pinned);
                mapped[key] = handle;
            }
            var pointer = handle.AddrOfPinnedObject();
            stream = new DataStream(pointer, bytes.Length, mode != MapMode.Write && mode != MapMode.WriteDiscard, mode != MapMode.Read);
            return new DataBox(pointer, resource.RowPitches[subresource], resource.DepthPitches[subresource]);
        }

        public void UnmapSubresource(Resource resource, int subresource)
        {
            var key = Tuple.Create(resource, subresource);
            GCHandle handle;
            if (mapped.TryGetValue(key, out handle))
            {
                handle.Free();
                mapped.Remove(key);
            }
        }
    }

    public class DeviceContext1 : DeviceContext
    {
        public DeviceContext1(IntPtr nativePointer) : base(nativePointer) { }
    }
}
