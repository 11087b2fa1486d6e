// Stand-in for FeralTic's IndexedIndirectBuffer (the FeralTic DX11 layer, see README.md): the
// five arguments of DrawIndexedInstancedIndirect (index count, instance count, start index, base
// vertex, start instance): shaders write them through WriteBuffer, or a view's hidden counter is
// copied into the instance count; ArgumentBuffer is what the draw reads.
using System;
using SharpDX;
using SharpDX.Direct3D11;
using Buffer = SharpDX.Direct3D11.Buffer;

namespace FeralTic.DX11.Resources
{
    public class IndexedIndirectBuffer : IDisposable
    {
        public IndexedIndirectBuffer(DxDevice device)
        {
            using (var data = DataStream.Create(new[] { 1, 1, 0, 0, 0 }, true, false))
            {
                ArgumentBuffer = new Buffer(device.Device, data, new BufferDescription
                {
                    SizeInBytes = 20,
                    Usage = ResourceUsage.Default,
                    OptionFlags = ResourceOptionFlags.DrawIndirectArguments
                });
            }
            WriteBuffer = DX11RawBuffer.CreateWriteable(device, 20, new RawBufferBindings { WriteMode = eRawBufferWriteMode.Default });
        }

        /// <summary>Starts with the given arguments instead of one index and one instance.</summary>
        public IndexedIndirectBuffer(DxDevice device, DrawIndexedInstancedArgs args) : this(device)
        {
            device.Device.ImmediateContext.UpdateSubresource(new[] { args.IndexCountPerInstance, args.InstanceCount, args.StartIndexLocation, args.BaseVertexLocation, args.StartInstanceLocation }, ArgumentBuffer);
        }

        public Buffer ArgumentBuffer { get; private set; }

        public DX11RawBuffer WriteBuffer { get; private set; }

        public void UpdateArgumentBuffer(RenderContext context)
        {
            context.Context.CopyResource(WriteBuffer.Buffer, ArgumentBuffer);
        }

        /// <summary>The view's hidden counter becomes the instance count.</summary>
        public void CopyInstanceCount(DeviceContext context, UnorderedAccessView view)
        {
            context.CopyStructureCount(ArgumentBuffer, 4, view);
        }

        public void Dispose()
        {
            WriteBuffer.Dispose();
            ArgumentBuffer.Dispose();
        }
    }
}
