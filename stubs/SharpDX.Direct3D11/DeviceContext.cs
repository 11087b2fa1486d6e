// Stand-in for SharpDX.Direct3D11 (see README.md): the context copies, updates, maps and unmaps
// the bytes that resources keep; setting state and drawing do nothing more, as nothing renders here.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace SharpDX.Direct3D11
{
    public class CommonShaderStage
    {
        public void SetShaderResources(int startSlot, params ShaderResourceView[] shaderResourceViews) { }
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

    public class ComputeShaderStage : CommonShaderStage
    {
        public void SetUnorderedAccessViews(int startSlot, UnorderedAccessView[] unorderedAccessViews, int[] uavInitialCounts) { }
    }

    public class OutputMergerStage
    {
        public void SetRenderTargets(DepthStencilView depthStencilView, params RenderTargetView[] renderTargetViews) { }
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

        public void ClearState() { }

        public void Flush() { }

        public void Begin(Asynchronous asyncObj) { }

        public void End(Asynchronous asyncObj) { }

        /// <summary>Queries finish at once: no GPU work is ever pending.</summary>
        public bool IsDataAvailable(Asynchronous asyncObj) { return true; }

        /// <summary>Counters stay at zero, as nothing is drawn.</summary>
        public T GetData<T>(Asynchronous data) where T : struct { return default(T); }

        public void CopyResource(Resource source, Resource destination)
        {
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
