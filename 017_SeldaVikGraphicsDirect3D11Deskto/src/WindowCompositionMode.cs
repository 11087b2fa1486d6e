/*
 * Window composition modes; RenderWindow builds a swap chain only for Disabled.
 */
using SharpDX.Direct3D11;

namespace SeldaVik.Graphics.Direct3D11.Desktop
{
  public enum WindowCompositionMode
  {
    Disabled = 0,


    Opaque = 1,


    AlphaBlend = 2
  } 
}
