// Stand-in for FeralTic's non-generic ConstantBuffer (the FeralTic DX11 layer, see README.md): a
// constant buffer of a given size in bytes (rounded up to 16), its bytes written from an array.
using System;
using SharpDX;
using SharpDX.Direct3D11;
using Buffer = SharpDX.Direct3D11.Buffer;

namespace FeralTic.DX11
{
    public class ConstantBuffer : IDisposable
    {
        public ConstantBuffer(DxDevice device, int size)
        {
            Buffer = new Buffer(device.Device, new BufferDescription
            {
                SizeInBytes = (size + 15) / 16 * 16,
                Usage = ResourceUsage.Default,
                BindFlags = BindFlags.ConstantBuffer
            });
        }

        public Buffer Buffer { get; private set; }

        /// <summary>The first count elements of data, from the start of the buffer.</summary>
        public void WriteData<T>(DeviceContext context, T[] data, int count) where T : struct
        {
            var bytes = Utilities.SizeOf<T>() * count;
            context.UpdateSubresource(data, Buffer, 0, 0, 0, new ResourceRegion(0, 0, 0, bytes, 1, 1));
        }

        public void Dispose()
        {
            Buffer.Dispose();
        }
    }
}
