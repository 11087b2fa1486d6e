// Stand-in for FeralTic's ConstantBuffer<T> (the FeralTic DX11 layer, see README.md): a constant
// buffer the size of one T (rounded up to 16 bytes), its bytes set from a T.
using System;
using SharpDX;
using SharpDX.Direct3D11;
using Buffer = SharpDX.Direct3D11.Buffer;

namespace FeralTic.DX11
{
    public class ConstantBuffer<T> : IDisposable where T : struct
    {
        public ConstantBuffer(DxDevice device)
        {
            Buffer = new Buffer(device.Device, new BufferDescription
            {
                SizeInBytes = (Utilities.SizeOf<T>() + 15) / 16 * 16,
                Usage = ResourceUsage.Default,
                BindFlags = BindFlags.ConstantBuffer
            });
        }

        public Buffer Buffer { get; private set; }

        /// <summary>A RenderContext converts to its device context, so either may be passed.</summary>
        public void Update(DeviceContext context, ref T data)
        {
            context.UpdateSubresource(ref data, Buffer);
        }

        public void Dispose()
        {
            Buffer.Dispose();
        }
    }
}
