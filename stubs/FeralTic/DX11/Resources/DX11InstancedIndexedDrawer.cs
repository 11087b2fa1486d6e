// Stand-in for FeralTic's DX11InstancedIndexedDrawer (the FeralTic DX11 layer, see README.md):
// draws an indexed geometry InstanceCount times.
namespace FeralTic.DX11.Resources
{
    public class DX11InstancedIndexedDrawer : IDX11GeometryDrawer<DX11IndexedGeometry>
    {
        private DX11IndexedGeometry geometry;

        public DX11InstancedIndexedDrawer()
        {
            InstanceCount = 1;
        }

        public int InstanceCount { get; set; }

        public void Assign(DX11IndexedGeometry geometry)
        {
            this.geometry = geometry;
        }

        public void PrepareInputAssembler(RenderContext context, SharpDX.Direct3D11.InputLayout layout)
        {
            context.Context.InputAssembler.InputLayout = layout;
        }

        public void Draw(RenderContext context)
        {
            context.Context.DrawIndexedInstanced(geometry.IndexBuffer.IndicesCount, InstanceCount, 0, 0, 0);
        }
    }
}
