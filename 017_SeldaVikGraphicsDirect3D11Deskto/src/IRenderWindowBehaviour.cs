/*
 * Contract for add-ons that a RenderWindow attaches when it is built and detaches on Dispose.
 */
namespace SeldaVik.Graphics.Direct3D11.Desktop
{
  public interface IRenderWindowBehaviour
  {
    void Attach(RenderWindow renderWindow);

    void Detatch(RenderWindow renderWindow);
  }
}
