// Stand-in for FeralTic's DX11NullDrawer (the FeralTic DX11 layer, see README.md): draws a null
// geometry's vertices (instanced when more than one instance), clearing the input layout.
namespace FeralTic.DX11.Resources
{
    public class DX11NullDrawer : IDX11GeometryDrawer<DX11NullGeometry>
    {
        public DX11NullDrawer()
        {
            VertexCount = 1;
            InstanceCount = 1;
        }

        public int VertexCount { get; set; }

        public int InstanceCount { get; set; }

        public void Assign(DX11NullGeometry geometry) { }

        public void PrepareInputAssembler(RenderContext context, SharpDX.Direct3D11.InputLayout layout)
        {
            context.Context.InputAssembler.InputLayout = null;
        }

        public void Draw(RenderContext context)
        {
            if (InstanceCount > 1)
                context.Context.DrawInstanced(VertexCount, InstanceCount, 0, 0);
            else
                context.Context.Draw(VertexCount, 0);
        }
    }
}
