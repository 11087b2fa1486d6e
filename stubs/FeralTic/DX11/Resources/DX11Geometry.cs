// Stand-in for FeralTic's DX11Geometry (the FeralTic DX11 layer, see README.md): a mesh geometry
// drawn with the input layout it is bound with; the plain one has no buffers and draws nothing.
using SharpDX.Direct3D11;

namespace FeralTic.DX11.Resources
{
    public class DX11Geometry : DX11BaseGeometry
    {
        public DX11Geometry(DxDevice device) : base(device) { }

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

        public override IDxGeometry ShallowCopy()
        {
            var copy = (DX11Geometry)MemberwiseClone();
            return copy;
        }

        public override void Dispose()
        {
        }
    }
}
