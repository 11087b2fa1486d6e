/*
 * Contract for creating a RenderWindow from a named source and creation options, as
 * RenderWindowFactory does.
 */
using SeldaVik.Core;
using SeldaVik.Graphics.Direct2D;

namespace SeldaVik.Graphics.Direct3D11.Desktop
{
  public interface IRenderWindowFactory
  {
    RenderWindow CreateRenderWidow
      (
        INamed source,
        RenderWindowCreationOptions creationOptions
      );
  }
}
