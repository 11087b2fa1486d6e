// Stand-in for FeralTic's DX11VertexGeometry (the FeralTic DX11 layer, see README.md): a vertex
// buffer of VerticesCount vertices of VertexSize bytes, drawn in order unless another drawer is
// assigned.
using SharpDX.Direct3D11;
using Buffer = SharpDX.Direct3D11.Buffer;

namespace FeralTic.DX11.Resources
{
    public class DX11VertexGeometry : DX11Geometry
    {
        private IDX11GeometryDrawer<DX11VertexGeometry> drawer;
        private bool owner = true;

        public DX11VertexGeometry(DxDevice device) : base(device) { }

        public Buffer VertexBuffer { get; set; }

        public int VerticesCount { get; set; }

        /// <summary>Bytes a vertex.</summary>
        public int VertexSize { get; set; }

        public void AssignDrawer(IDX11GeometryDrawer<DX11VertexGeometry> drawer)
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
            else
                context.Context.Draw(VerticesCount, 0);
        }

        public override void DrawInstanced(RenderContext context, int instanceCount)
        {
            context.Context.DrawInstanced(VerticesCount, instanceCount, 0, 0);
        }

        /// <summary>The copy shares the buffer (it stays this one's to dispose) and draws in order until given a drawer.</summary>
        public override IDxGeometry ShallowCopy()
        {
            var copy = (DX11VertexGeometry)MemberwiseClone();
            copy.owner = false;
            copy.drawer = null;
            return copy;
        }

        public override void Dispose()
        {
            if (owner && VertexBuffer != null)
                VertexBuffer.Dispose();
        }
    }
}
