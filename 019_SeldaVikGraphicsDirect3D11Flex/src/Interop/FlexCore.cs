/*
 * Declares the managed form of the native error callback, plus GeometryDisplayDescription, a draw
 * range giving a start index, an index count and a primitive topology.
 */
using SharpDX;

namespace SeldaVik.Graphics.Direct3D11.Flex.Interop
{
    #region Callback delegate

    public delegate void FlexErrorDelegate(ErrorSeverity type, string msg, string file, int line);

    #endregion

    #region Rigidbodies Distance Fields
    #endregion
}

namespace SeldaVik.Graphics.Direct3D11.Flex
{
    #region Solver data

    public struct GeometryDisplayDescription
    {
        public int StartIndex;
        public int IndexCount;
        public SharpDX.Direct3D.PrimitiveTopology topology;
    }

    #endregion
}
