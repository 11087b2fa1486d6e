// Stand-in for FeralTic's DX11Geometry (the FeralTic DX11 layer, see README.md): a mesh geometry
// drawn with the input layout it is bound with; vertex buffers added to it (one slot each) bring
// their input elements into its layout, and an index buffer may be attached. The plain one draws
// nothing.
using System.Collections.Generic;
using System.Linq;
using SharpDX.Direct3D11;

namespace FeralTic.DX11.Resources
{
    public class DX11Geometry : DX11BaseGeometry
    {
        private readonly List<DX11VertexBuffer> vertexBuffers = new List<DX11VertexBuffer>();

        public DX11Geometry(DxDevice device) : base(device) { }

        /// <summary>The attached index buffer, if any; it stays its owner's.</summary>
        protected DX11IndexBuffer AttachedIndexBuffer { get; private set; }

        /// <summary>The buffers go to the next slots; the layout becomes the elements of all added buffers. They stay their owner's.</summary>
        public void AddVertexBuffers(DX11VertexBuffer[] buffers)
        {
            vertexBuffers.AddRange(buffers);
            InputLayout = vertexBuffers.SelectMany(b => b.InputElements).ToArray();
        }

        public void AttachIndexBuffer(DX11IndexBuffer indexBuffer)
        {
            AttachedIndexBuffer = indexBuffer;
        }

        public override void Bind(RenderContext context, InputLayout layout)
        {
            context.Context.InputAssembler.PrimitiveTopology = Topology;
            context.Context.InputAssembler.InputLayout = layout;
        }

        public override void Draw(RenderContext context)
        {
        }

        /// <summary>Draws the geometry instanceCount times over.</summary>
        public virtual void DrawInstanced(RenderContext context, int instanceCount)
        {
            for (var i = 0; i < instanceCount; i++)
                Draw(context);
        }

        /// <summary>How many instances a draw of this geometry makes (1 unless it is an instanced copy).</summary>
        public int InstanceCount { get; private set; } = 1;

        /// <summary>A copy sharing the buffers whose draws make instanceCount instances.</summary>
        public DX11Geometry GetInstancedCopy(int instanceCount)
        {
            var copy = (DX11Geometry)MemberwiseClone();
            copy.InstanceCount = instanceCount;
            return copy;
        }

        public override IDxGeometry ShallowCopy()
        {
            return (DX11Geometry)MemberwiseClone();
        }

        public override void Dispose()
        {
        }
    }
}
