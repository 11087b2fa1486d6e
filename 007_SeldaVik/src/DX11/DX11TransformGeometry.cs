/*
 * Instanced geometry whose per-instance data is a 4x4 Matrix, sent as four float4 rows under
 * INSTANCETRANSFORM indices 0 to 3 at byte offsets 0, 16, 32 and 48 in slot 1. The constructor
 * creates a dynamic buffer for transformcount matrices at a 64-byte stride. WriteData copies the
 * matrices as stored, while WriteDataTransposed transposes each one first, so the four float4
 * elements then carry the columns instead of the rows.
 */
using FeralTic.DX11;
using FeralTic.DX11.Resources;
using SharpDX;
using SharpDX.DXGI;
using System;
using Devices = SharpDX.Direct3D11;

namespace SeldaVik.DX11
{
    public class DX11TransformGeometry : DX11InstancedGeometry
    {
        public bool UseColor { get; private set; }
        public DX11TransformGeometry(RenderDevice device, int transformcount, bool usecolor = false) : base(device)
        {
            this.UseColor = usecolor;

            InstanceCount = transformcount;
            InstanceStride = System.Runtime.InteropServices.Marshal.SizeOf(typeof(Matrix));
            InstanceBuffer = DX11VertexBuffer.CreateDynamic(this.device,InstanceCount, InstanceStride).Buffer;
            this.InstanceLayout = new Devices.InputElement[]
            { 
                new Devices.InputElement("INSTANCETRANSFORM", 0, Format.R32G32B32A32_Float , 0, 1, Devices.InputClassification.PerInstanceData, 1),
                new Devices.InputElement("INSTANCETRANSFORM", 1, Format.R32G32B32A32_Float ,16, 1, Devices.InputClassification.PerInstanceData, 1),
                new Devices.InputElement("INSTANCETRANSFORM", 2, Format.R32G32B32A32_Float ,32, 1, Devices.InputClassification.PerInstanceData, 1),
                new Devices.InputElement("INSTANCETRANSFORM", 3, Format.R32G32B32A32_Float ,48, 1, Devices.InputClassification.PerInstanceData, 1),
            };
        }

        /// <summary>
        /// Mapping with WriteDiscard replaces the whole buffer, so each call must supply every
        /// instance, and no more than InstanceCount matrices fit.
        /// </summary>
        public void WriteData(RenderContext context, Matrix[] matrices)
        {
            Devices.Buffer temp;
            DataStream stream;

            temp = InstanceBuffer;

            context.Context.MapSubresource(temp, 0, Devices.MapMode.WriteDiscard, Devices.MapFlags.None, out stream);
            stream.WriteRange(matrices);
            context.Context.UnmapSubresource(temp, 0);
        }

        /// <summary>
        /// Writes one transposed matrix at a time, so the stream moves 64 bytes per instance; the
        /// array must not exceed the InstanceCount matrices the buffer holds.
        /// </summary>
        public void WriteDataTransposed(RenderContext context, Matrix[] matrices)
        {
            Devices.Buffer temp;
            DataStream stream;

            temp = InstanceBuffer;

            context.Context.MapSubresource(temp, Devices.MapMode.WriteDiscard, Devices.MapFlags.None, out stream);

            foreach (var item in matrices)
            {
                stream.Write(Matrix.Transpose(item));
            }

            context.Context.UnmapSubresource(temp, 0);
        }
    }
}
