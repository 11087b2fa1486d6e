// Stand-in for FeralTic's DX11StructuredBufferRegion (the FeralTic DX11 layer, see README.md): views
// of a range of a structured buffer's elements, the buffer staying its owner's.
using System;
using SharpDX.Direct3D11;

namespace FeralTic.DX11.Resources
{
    public class DX11StructuredBufferRegion : IDxShaderResource, IDxUnorderedResource, IDisposable
    {
        public DX11StructuredBufferRegion(DxDevice device, DX11StructuredBuffer buffer, int firstElement, int elementCount)
        {
            var shader = new ShaderResourceViewDescription { Format = SharpDX.DXGI.Format.Unknown, Dimension = SharpDX.Direct3D.ShaderResourceViewDimension.Buffer };
            shader.Buffer.FirstElement = firstElement;
            shader.Buffer.ElementCount = elementCount;
            ShaderView = new ShaderResourceView(device.Device, buffer.Buffer, shader);
            if (buffer.UnorderedView != null)
            {
                var unordered = new UnorderedAccessViewDescription { Format = SharpDX.DXGI.Format.Unknown, Dimension = UnorderedAccessViewDimension.Buffer };
                unordered.Buffer.FirstElement = firstElement;
                unordered.Buffer.ElementCount = elementCount;
                UnorderedView = new UnorderedAccessView(device.Device, buffer.Buffer, unordered);
            }
        }

        public ShaderResourceView ShaderView { get; private set; }

        /// <summary>Null when the buffer isn't writeable.</summary>
        public UnorderedAccessView UnorderedView { get; private set; }

        public void Dispose()
        {
            if (UnorderedView != null) UnorderedView.Dispose();
            ShaderView.Dispose();
        }
    }
}
