/*
 * Instanced geometry whose per-instance data is a single Vector3 position. The constructor creates
 * a dynamic buffer for transformcount entries at a 12-byte stride and declares INSTANCEPOSITION in
 * slot 1, stepping once per instance. WriteData replaces the buffer contents on each call.
 */
using FeralTic.DX11;
using FeralTic.DX11.Resources;
using SharpDX;
using SharpDX.DXGI;
using System;
using Devices = SharpDX.Direct3D11;

namespace SeldaVik.DX11
{
    public class DX11PositionGeometry : DX11InstancedGeometry
    {
        public bool UseColor { get; private set; }
        public DX11PositionGeometry(RenderDevice device, int transformcount, bool usecolor = false) : base(device)
        {
            this.UseColor = usecolor;

            InstanceCount = transformcount;
            InstanceStride = System.Runtime.InteropServices.Marshal.SizeOf(typeof(Vector3));
            InstanceBuffer = DX11VertexBuffer.CreateDynamic(this.device,InstanceCount, InstanceStride).Buffer;
            this.InstanceLayout = new Devices.InputElement[1]
            { 
                new Devices.InputElement("INSTANCEPOSITION", 0, Format.R32G32B32_Float, 0, 1, Devices.InputClassification.PerInstanceData, 1)
            };
        }

        /// <summary>
        /// WriteDiscard drops the previous contents, so every call must write all positions, and
        /// the array must fit the buffer sized for InstanceCount entries.
        /// </summary>
        public void WriteData(RenderContext context, Vector3[] matrices)
        {
            Devices.Buffer temp;
            DataStream stream;

            temp = InstanceBuffer;

            context.Context.MapSubresource(temp, 0, Devices.MapMode.WriteDiscard, Devices.MapFlags.None, out stream);
            stream.WriteRange(matrices);
            context.Context.UnmapSubresource(temp, 0);
        }
    }
}
