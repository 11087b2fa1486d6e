// Stand-in for FeralTic's IDxGeometryDrawer (the FeralTic DX11 layer, see README.md): the draw
// call a geometry hands its drawing to.
using SharpDX.Direct3D11;

namespace FeralTic.DX11
{
    public interface IDxGeometryDrawer
    {
        void PrepareInputAssembler(RenderContext context, InputLayout layout);

        void Draw(RenderContext context);
    }
}
