/*
 * Plain pair of unsigned 32-bit integers, with field x laid out before field y.
 */
namespace SeldaVik.Nodes.DX11.SceneGraph.Modifiers.CS
{
    public struct uint2
    {
        public uint x;
        public uint y;
    }
}
