// Stand-in for FeralTic's InstancedIndirectBuffer (the FeralTic DX11 layer, see README.md): the
// four arguments of DrawInstancedIndirect (vertex count, instance count, start vertex, start
// instance): shaders write them through WriteBuffer, or a view's hidden counter is copied into
// one of them; ArgumentBuffer is what the draw reads.
using System;
using SharpDX;
using SharpDX.Direct3D11;
using Buffer = SharpDX.Direct3D11.Buffer;

namespace FeralTic.DX11.Resources
{
    public class InstancedIndirectBuffer : IDisposable
    {
        public InstancedIndirectBuffer(DxDevice device)
        {
            using (var data = DataStream.Create(new[] { 1, 1, 0, 0 }, true, false))
            {
                ArgumentBuffer = new Buffer(device.Device, data, new BufferDescription
                {
                    SizeInBytes = 16,
                    Usage = ResourceUsage.Default,
                    OptionFlags = ResourceOptionFlags.DrawIndirectArguments
                });
            }
            WriteBuffer = DX11RawBuffer.CreateWriteable(device, 16, new RawBufferBindings { WriteMode = eRawBufferWriteMode.Default });
        }

        public Buffer ArgumentBuffer { get; private set; }

        public DX11RawBuffer WriteBuffer { get; private set; }

        public void UpdateArgumentBuffer(RenderContext context)
        {
            context.Context.CopyResource(WriteBuffer.Buffer, ArgumentBuffer);
        }

        /// <summary>The view's hidden counter becomes the vertex count.</summary>
        public void CopyVertexCount(DeviceContext context, UnorderedAccessView view)
        {
            context.CopyStructureCount(ArgumentBuffer, 0, view);
        }

        /// <summary>The first uint of the buffer becomes the vertex count.</summary>
        public void CopyVertexCount(DeviceContext context, Buffer buffer)
        {
            context.CopySubresourceRegion(buffer, 0, new ResourceRegion(0, 0, 0, 4, 1, 1), ArgumentBuffer, 0);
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
