// Stand-in for FeralTic's IDX11GeometryDrawer (the FeralTic DX11 layer, see README.md): a drawer
// assigned to one geometry of a kind.
namespace FeralTic.DX11
{
    public interface IDX11GeometryDrawer<T> : IDxGeometryDrawer where T : IDxGeometry
    {
        void Assign(T geometry);
    }
}
