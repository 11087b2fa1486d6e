using SharpDX;

namespace SeldaVik.Graphics.Direct3D11.Flex.Interop
{
    #region Library Creation

    #endregion

    #region Solver Creation

    #endregion

    #region Functions

    #endregion

    #region Simulation Setup

    #endregion

    #region Collision Shapes

    #endregion

    #region Rigidbodies

    #endregion
}
