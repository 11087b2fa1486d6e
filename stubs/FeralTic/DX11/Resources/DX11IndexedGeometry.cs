// Stand-in for FeralTic's DX11IndexedGeometry (the FeralTic DX11 layer, see README.md): a mesh of
// a vertex buffer and an index buffer, drawn indexed unless another drawer is assigned.
using SharpDX.Direct3D11;

namespace FeralTic.DX11.Resources
{
    public class DX11IndexedGeometry : DX11Geometry
    {
        private IDX11GeometryDrawer<DX11IndexedGeometry> drawer;
        private bool owner = true;

        public DX11IndexedGeometry(DxDevice device) : base(device) { }

        public DX11VertexBuffer VertexBuffer { get; set; }

        public DX11IndexBuffer IndexBuffer { get; set; }

        public int VerticesCount { get { return VertexBuffer == null ? 0 : VertexBuffer.VerticesCount; } }

        public void AssignDrawer(IDX11GeometryDrawer<DX11IndexedGeometry> drawer)
        {
            this.drawer = drawer;
            drawer.Assign(this);
        }

        public override void Bind(RenderContext context, InputLayout layout)
        {
            base.Bind(context, layout);
            if (drawer != null)
                drawer.PrepareInputAssembler(context, layout);
        }

        public override void Draw(RenderContext context)
        {
            if (drawer != null)
                drawer.Draw(context);
            else if (IndexBuffer != null)
                context.Context.DrawIndexed(IndexBuffer.IndicesCount, 0, 0);
        }

        public override void DrawInstanced(RenderContext context, int instanceCount)
        {
            if (IndexBuffer != null)
                context.Context.DrawIndexedInstanced(IndexBuffer.IndicesCount, instanceCount, 0, 0, 0);
        }

        /// <summary>The copy shares the buffers (they stay this one's to dispose) and draws indexed until given a drawer.</summary>
        public override IDxGeometry ShallowCopy()
        {
            var copy = (DX11IndexedGeometry)MemberwiseClone();
            copy.owner = false;
            copy.drawer = null;
            return copy;
        }

        public override void Dispose()
        {
            if (!owner)
                return;
            if (VertexBuffer != null) VertexBuffer.Dispose();
            if (IndexBuffer != null) IndexBuffer.Dispose();
        }
    }
}
