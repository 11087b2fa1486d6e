/*
 * Builds RenderWindows that all share the Direct3D11 device and Direct2D context passed to the
 * constructor. Each call to CreateRenderWidow invokes the behaviour delegate afresh, so every
 * window gets the list returned at its own creation time, and the window attaches those behaviours
 * itself during construction.
 */
using System;
using System.Collections.Generic;
using SeldaVik.Core;
using SeldaVik.Graphics.Direct2D;

namespace SeldaVik.Graphics.Direct3D11.Desktop
{
  public sealed class RenderWindowFactory : IRenderWindowFactory
  {
    private Direct3D11GraphicsDevice graphicsDevice;
    private Direct2DRenderContext d2dContext;

    /// <summary>
    /// Optional, and invoked once for each window created to supply that window's behaviour list.
    /// </summary>
    private readonly Func<IReadOnlyList<IRenderWindowBehaviour>>? behavioursFactory;


    public RenderWindowFactory
      (
        Direct3D11GraphicsDevice graphicsDevice,
        Direct2DRenderContext d2dContext,
        Func<IReadOnlyList<IRenderWindowBehaviour>>? behaviours
      )
    {
      this.graphicsDevice = graphicsDevice;
      this.d2dContext = d2dContext;
      this.behavioursFactory = behaviours;
    }



    /// <summary>
    /// When no delegate is supplied, the window receives an empty behaviour list.
    /// </summary>
    public RenderWindow CreateRenderWidow
      (
        INamed source,
        RenderWindowCreationOptions creationOptions
      ) =>
      new RenderWindow
      (
        graphicsDevice,
        d2dContext,
        source,
        creationOptions,
        behavioursFactory?.Invoke() ?? Array.Empty<IRenderWindowBehaviour>()
      );
  }
}
