/*
 * Declares RenderControl, a public class with no members.
 */
using System.Windows.Forms;
using SeldaVik.Core;
using SeldaVik.Graphics.Direct3D11;
using SharpDX;
using SharpDX.Direct3D11;


namespace SeldaVik.Graphics.Direct3D11.Desktop
{
  public class RenderControl
  {
  }
}
