// Stand-in for FeralTic's DX11NullGeometry (the FeralTic DX11 layer, see README.md): a geometry
// with no vertex buffer, shaders making their vertices from the vertex id; its drawer says how
// many (one point unless told otherwise).
using SharpDX.Direct3D;
using SharpDX.Direct3D11;

namespace FeralTic.DX11.Resources
{
    public class DX11NullGeometry : DX11BaseGeometry
    {
        private IDX11GeometryDrawer<DX11NullGeometry> drawer;

        public DX11NullGeometry(DxDevice device) : this(device, 1) { }

        public DX11NullGeometry(DxDevice device, int vertexCount) : this(device, new DX11NullDrawer { VertexCount = vertexCount, InstanceCount = 1 }) { }

        public DX11NullGeometry(DxDevice device, IDX11GeometryDrawer<DX11NullGeometry> drawer) : base(device)
        {
            Topology = PrimitiveTopology.PointList;
            AssignDrawer(drawer);
        }

        public void AssignDrawer(IDX11GeometryDrawer<DX11NullGeometry> drawer)
        {
            this.drawer = drawer;
            drawer.Assign(this);
        }

        /// <summary>No layout, no buffers: the topology only.</summary>
        public void Bind(RenderContext context)
        {
            Bind(context, null);
        }

        public override void Bind(RenderContext context, InputLayout layout)
        {
            context.Context.InputAssembler.PrimitiveTopology = Topology;
            drawer.PrepareInputAssembler(context, layout);
        }

        public override void Draw(RenderContext context)
        {
            drawer.Draw(context);
        }

        public override IDxGeometry ShallowCopy()
        {
            var copy = new DX11NullGeometry(device, drawer);
            drawer.Assign(this);
            copy.Topology = Topology;
            copy.HasBoundingBox = HasBoundingBox;
            copy.BoundingBox = BoundingBox;
            copy.PrimitiveType = PrimitiveType;
            copy.Tag = Tag;
            return copy;
        }

        /// <summary>It owns nothing.</summary>
        public override void Dispose()
        {
        }
    }
}
