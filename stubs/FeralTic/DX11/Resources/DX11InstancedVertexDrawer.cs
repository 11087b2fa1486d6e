// Stand-in for FeralTic's DX11InstancedVertexDrawer (the FeralTic DX11 layer, see README.md):
// draws a vertex geometry InstanceCount times.
namespace FeralTic.DX11.Resources
{
    public class DX11InstancedVertexDrawer : IDX11GeometryDrawer<DX11VertexGeometry>
    {
        private DX11VertexGeometry geometry;

        public DX11InstancedVertexDrawer()
        {
            InstanceCount = 1;
        }

        public int InstanceCount { get; set; }

        public void Assign(DX11VertexGeometry geometry)
        {
            this.geometry = geometry;
        }

        public void PrepareInputAssembler(RenderContext context, SharpDX.Direct3D11.InputLayout layout)
        {
            context.Context.InputAssembler.InputLayout = layout;
        }

        public void Draw(RenderContext context)
        {
            context.Context.DrawInstanced(geometry.VerticesCount, InstanceCount, 0, 0);
        }
    }
}
