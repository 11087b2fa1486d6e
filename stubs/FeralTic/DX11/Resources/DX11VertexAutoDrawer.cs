// Stand-in for FeralTic's DX11VertexAutoDrawer (the FeralTic DX11 layer, see README.md): draws a
// vertex geometry that stream output filled, as many vertices as were written; the stand-in's
// context has no DrawAuto, so it draws the geometry's VerticesCount.
namespace FeralTic.DX11.Resources
{
    public class DX11VertexAutoDrawer : IDX11GeometryDrawer<DX11VertexGeometry>
    {
        private DX11VertexGeometry geometry;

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
            context.Context.Draw(geometry.VerticesCount, 0);
        }
    }
}
