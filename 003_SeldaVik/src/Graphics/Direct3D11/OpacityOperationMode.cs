/*
 * Three opacity modes numbered zero to two; Replace is zero and therefore the default.
 */
namespace SeldaVik.Graphics.Direct3D11
{
  public enum OpacityOperationMode
  {
    Replace,
    Multiply,
    Add
  }
}
