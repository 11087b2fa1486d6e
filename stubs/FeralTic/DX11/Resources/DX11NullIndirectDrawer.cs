// Stand-in for FeralTic's DX11NullIndirectDrawer (the FeralTic DX11 layer, see README.md): draws a
// null geometry with the vertex and instance counts its IndirectArgs hold on the GPU.
using System;
using SharpDX;
using SharpDX.Direct3D11;

namespace FeralTic.DX11.Resources
{
    public class DX11NullIndirectDrawer : IDX11GeometryDrawer<DX11NullGeometry>, IDisposable
    {
        /// <summary>No arguments yet: Update makes them.</summary>
        public DX11NullIndirectDrawer() { }

        public DX11NullIndirectDrawer(DxDevice device)
        {
            IndirectArgs = new InstancedIndirectBuffer(device);
        }

        public InstancedIndirectBuffer IndirectArgs { get; private set; }

        /// <summary>Makes the arguments when there are none, and sets the vertex and instance counts.</summary>
        public void Update(DxDevice device, int vertexCount, int instanceCount)
        {
            if (IndirectArgs == null)
                IndirectArgs = new InstancedIndirectBuffer(device);
            var counts = new[] { vertexCount, instanceCount };
            device.Device.ImmediateContext.UpdateSubresource(counts, IndirectArgs.ArgumentBuffer, 0, 0, 0, new ResourceRegion(0, 0, 0, 8, 1, 1));
        }

        public void Assign(DX11NullGeometry geometry) { }

        public void PrepareInputAssembler(RenderContext context, InputLayout layout)
        {
            context.Context.InputAssembler.InputLayout = null;
        }

        public void Draw(RenderContext context)
        {
            context.Context.DrawInstancedIndirect(IndirectArgs.ArgumentBuffer, 0);
        }

        public void Dispose()
        {
            if (IndirectArgs != null)
                IndirectArgs.Dispose();
        }
    }
}
