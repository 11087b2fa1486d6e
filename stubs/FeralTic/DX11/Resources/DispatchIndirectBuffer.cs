// Stand-in for FeralTic's DispatchIndirectBuffer (the FeralTic DX11 layer, see README.md): the
// three thread group counts of DispatchIndirect: shaders write them through WriteBuffer's raw
// view, UpdateArgumentBuffer copies them into ArgumentBuffer that DispatchIndirect reads.
using System;
using SharpDX;
using SharpDX.Direct3D11;
using Buffer = SharpDX.Direct3D11.Buffer;

namespace FeralTic.DX11.Resources
{
    public class DispatchIndirectBuffer : IDisposable
    {
        public DispatchIndirectBuffer(DxDevice device)
        {
            using (var data = DataStream.Create(new[] { 1, 1, 1 }, true, false))
            {
                ArgumentBuffer = new Buffer(device.Device, data, new BufferDescription
                {
                    SizeInBytes = 12,
                    Usage = ResourceUsage.Default,
                    OptionFlags = ResourceOptionFlags.DrawIndirectArguments
                });
            }
            WriteBuffer = DX11RawBuffer.CreateWriteable(device, 12, new RawBufferBindings { WriteMode = eRawBufferWriteMode.Default });
        }

        public Buffer ArgumentBuffer { get; private set; }

        public DX11RawBuffer WriteBuffer { get; private set; }

        public void UpdateArgumentBuffer(RenderContext context)
        {
            context.Context.CopyResource(WriteBuffer.Buffer, ArgumentBuffer);
        }

        public void Dispose()
        {
            WriteBuffer.Dispose();
            ArgumentBuffer.Dispose();
        }
    }
}
