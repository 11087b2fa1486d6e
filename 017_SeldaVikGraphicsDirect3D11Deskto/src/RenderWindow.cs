/*
 * Hosts rendering in a Windows Forms window: it creates the form, a shared Vector4 constant buffer
 * and a swap chain with a Direct2D surface, then wraps the swap chain's frame buffer and render
 * view in a RenderOutput. The swap chain and RenderOutput are rebuilt when the options or the flip
 * mode change. On resize the swap chain is resized and the RenderOutput replaced. Behaviours
 * attach once construction is complete and detach first on Dispose.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using SeldaVik.Core;
using SeldaVik.Core.Graphics;
using SeldaVik.Core.Maths;
using SeldaVik.Graphics.Direct2D;
using SharpDX;
using SharpDX.Direct3D;
using SharpDX.Direct3D11;
using Resources = SharpDX.Direct3D11.Resource;



namespace SeldaVik.Graphics.Direct3D11.Desktop
{
  public class RenderWindow : IDisposable
  {
    private readonly Direct3D11GraphicsDevice graphicsDevice;
    private readonly Direct2DRenderContext d2dContext;


    private readonly DynamicConstantBuffer constantBuffer;
    private RenderWindowCreationOptions creationOptions;


    private readonly IReadOnlyList<IRenderWindowBehaviour> behaviours;


    public bool IgnorePosition { get; set; }

    public RenderWindowCreationOptions CreationOptions => creationOptions;
    public RenderWindowForm RenderForm => renderForm;
    public RenderOutput Output => renderOutput;


    public FrameBufferView FrameBufferView => swapChain.FrameBufferView;

    public SharpDX.Direct2D1.Bitmap1 RenderBitmap => swapChain.SurfaceBitmap;


    /// <summary>
    /// Changing the flag disposes and recreates the swap chain and RenderOutput; setting the same
    /// value does nothing.
    /// </summary>
    public bool FlipSequential
    {
      get => creationOptions.PreferFlipSequential;

      set
      {
        if (creationOptions.PreferFlipSequential != value)
        {
          creationOptions.PreferFlipSequential = value;

          SeldaVik.Core.Utilities.SafeDispose(ref swapChain);
          CreateSwapChain(creationOptions);
        }
      }
    }


    public SharpDX.Rectangle Bounds
    {
      get => new SharpDX.Rectangle(renderForm.Left, renderForm.Top, renderForm.Width, renderForm.Height);

      // Ignored entirely while IgnorePosition is true, and an unchanged rectangle also skips the
      // swap chain resize.
      set
      {
        if (!this.IgnorePosition)
        {
          var oldValue = new SharpDX.Rectangle(renderForm.Left, renderForm.Top, renderForm.Width, renderForm.Height);

          if (oldValue != value)
          {
            renderForm.Left   = value.Left;
            renderForm.Top    = value.Top;
            renderForm.Width  = value.Width;
            renderForm.Height = value.Height;

            Resize();
          }
        }
      }
    }


    private SwapchainWithDirect2DSupport swapChain;
    private RenderOutput renderOutput;


    private RenderWindowForm renderForm;


    public RenderWindow
      (
        Direct3D11GraphicsDevice graphicsDevice,
        Direct2DRenderContext d2dContext,
        INamed source,
        RenderWindowCreationOptions creationOptions,
        IReadOnlyList<IRenderWindowBehaviour> behaviours
      )
    {
      this.graphicsDevice = graphicsDevice;
      this.d2dContext     = d2dContext;

      this.creationOptions = creationOptions;
      this.behaviours      = behaviours;

      // The form must exist before CreateSwapChain runs, because that call needs its window
      // handle.
      renderForm             = new RenderWindowForm(source, creationOptions.CompositionMode);
      renderForm.Width       = 400;
      renderForm.Height      = 300;
      renderForm.BackColor   = System.Drawing.Color.Black;
      renderForm.ResizeEnd  += this.OnResizeEnd;
      // Resize only acts when the window state changes, such as on maximise or minimise, while
      // ResizeEnd handles drag-resizing.
      renderForm.Resize     += this.OnResize;


      // Created before the swap chain because every RenderOutput built later shares this buffer.
      this.constantBuffer = graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer<Vector4>();


      CreateSwapChain(creationOptions);

      // Behaviours attach last, so they see a window whose form, swap chain and output are already
      // in place.
      foreach (var item in behaviours)
      {
        item.Attach(this);
      }
    }


    /// <summary>
    /// Starts at the default FormWindowState, Normal, and holds the last state seen by OnResize.
    /// </summary>
    private System.Windows.Forms.FormWindowState lastWindowState;
    private void OnResize(object sender, EventArgs e)
    {
      if (this.lastWindowState != renderForm.WindowState)
      {
        this.lastWindowState = renderForm.WindowState;
        this.Resize();
      }
    }


    private void CreateSwapChain(RenderWindowCreationOptions creationOptions)
    {
      // Only Disabled composition builds a swap chain; Opaque and AlphaBlend throw before
      // renderOutput is replaced.
      if (creationOptions.CompositionMode == WindowCompositionMode.Disabled)
      {
        swapChain =
          this.graphicsDevice.ResourceFactory
          .CreateSwapchainWithDirect2DSupport
          (
            graphicsDevice,
            renderForm.Handle,
            d2dContext.DeviceContext,
            creationOptions.PreferFlipSequential
          );
      }
      else
      {
        throw new NotImplementedException("composition not supported yet");
      }

      // A fresh RenderOutput is needed because the frame buffer and render view belong to the new
      // swap chain.
      renderOutput =
        new RenderOutput
        (
          graphicsDevice,
          swapChain.FrameBufferView,
          swapChain.RenderView,
          constantBuffer
        );
    }


    /// <summary>
    /// The passed options are stored and become the new CreationOptions.
    /// </summary>
    public void SetOptions(RenderWindowCreationOptions creationOptions)
    {
      this.creationOptions = creationOptions;
      swapChain?.Dispose();

      CreateSwapChain(creationOptions);
    }


    private void OnResizeEnd(object sender, EventArgs e) => Resize();




    /// <summary>
    /// A new RenderOutput is required because the frame buffer and render view change on resize;
    /// the old one is disposed, which releases its shaders.
    /// </summary>
    public void Resize()
    {
      // Resized first, so FrameBufferView and RenderView reflect the new size before they are
      // wrapped again.
      this.swapChain.Resize();

      renderOutput.Dispose();
      renderOutput = new RenderOutput
      (
        graphicsDevice,
        swapChain.FrameBufferView,
        swapChain.RenderView,
        constantBuffer
      );
    }


    public void Present(bool verticalSync) => swapChain.Present(verticalSync);


    public void Dispose()
    {
      // Behaviours detach before the swap chain, form and constant buffer are disposed, so they
      // can still reach them.
      foreach (var item in behaviours)
      {
        item.Detatch(this);
      }


      swapChain.Dispose();

      renderForm.Dispose();
      constantBuffer.Dispose();
    }
  }




  /// <summary>
  /// Creation options altering the window behaviour
  /// </summary>
  public struct RenderWindowCreationOptions
  {
    /// <summary>
    /// CreateSwapChain accepts only Disabled; for the other modes the form also sets the
    /// no-redirection extended style.
    /// </summary>
    public WindowCompositionMode CompositionMode;


    /// <summary>
    /// Should the swapchain use flip sequential
    /// </summary>
    public bool PreferFlipSequential;


    public bool EnableDirect2d;


    public bool EnableDirect3dRendering;
  }
}
