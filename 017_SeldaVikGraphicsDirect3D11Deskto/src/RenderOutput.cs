/*
 * Draws one texture, or a list of caller render functions, into a swap chain's frame buffer
 * through a Direct3D11 graphics context. DrawTexture either clears the target, or binds a
 * pipeline, the luminance constant buffer, the texture and a point-clamp sampler and issues a
 * three-vertex draw, optionally fitted to keep the aspect ratio. Frame buffer and render state are
 * pushed before drawing and popped after it, so the caller's context comes back as it was.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using SeldaVik.Core;
using SeldaVik.Core.Graphics;
using SeldaVik.Core.Maths;
using SharpDX;
using SharpDX.Direct3D;
using SharpDX.Direct3D11;


namespace SeldaVik.Graphics.Direct3D11.Desktop
{
  /// <summary>
  /// Per-call settings for DrawTexture; Blackout takes priority over every other field.
  /// </summary>
  public struct OutputDrawOptions
  {
    public bool Blackout;

    public Color4 ClearColor;

    /// <summary>
    /// Written into all four components of the pixel-stage constant buffer at slot 0.
    /// </summary>
    public float Luminance;

    public bool ClearIfNullTexture;

    public bool PreserveAspectRatio;
  }


  public class RenderOutput
  {
    private readonly Direct3D11GraphicsDevice graphicsDevice;


    private BlitShaders shaders;


    /// <summary>
    /// Supplied by the caller; this class writes and binds it but never disposes it.
    /// </summary>
    private DynamicConstantBuffer constantBuffer;


    private Texture2dRenderView renderView;

    private FrameBufferView frameBuffer;


    public Texture2dReadView BackgroundTexture { get; set; }


    public RenderOutput
      (
        Direct3D11GraphicsDevice graphicsDevice,
        FrameBufferView frameBuffer,
        Texture2dRenderView renderView,
        DynamicConstantBuffer constantBuffer
      )
    {
      this.graphicsDevice = graphicsDevice;
      this.frameBuffer = frameBuffer;
      this.renderView = renderView;
      this.constantBuffer = constantBuffer;
    }




    public void DrawTexture
      (
        Direct3D11GraphicsContext graphicsContext,
        Texture2dReadView? inputTextureView,
        PipelineState? pipelineState,
        ref OutputDrawOptions drawOptions
      )
    {
      // Set before any branch, so it is updated even on blackout or when the input is null.
      BackgroundTexture = inputTextureView;

      // Clears to black and returns at once, without touching the frame buffer stack or the
      // shaders.
      if (drawOptions.Blackout)
      {
        graphicsContext.ClearRenderTarget(renderView, Color4.Black);
        return;
      }


      if (inputTextureView is not null)
      {
        //calculates if output is fitting to screen
        float textureRatio =
          (float)inputTextureView.Size.Width / (float)inputTextureView.Size.Height;

        var outputRatio = (float)frameBuffer.Viewport.Width / frameBuffer.Viewport.Height;

        // The comparison is exact: a 1920x1080 texture (1.777) on a 1024x768 viewport (1.333)
        // needs fitting, while 1280x720 on 1920x1080 does not.
        var resizeRequired = drawOptions.PreserveAspectRatio && !(textureRatio == outputRatio);



        graphicsContext.PushFrameBuffer(frameBuffer);

        if (resizeRequired)
        {
          // The fitted rectangle comes from the texture size and the render view size, and the
          // target is cleared to ClearColor only in this case, where the image does not span the
          // whole output.
          var rect = AspectRatios.FitRectangle(inputTextureView.Size, renderView.Size);

          graphicsContext.SetViewport(new ViewportF(rect));
          graphicsContext.ClearRenderTarget(renderView, drawOptions.ClearColor);
        }


        graphicsContext.PushState(graphicsDevice.RenderStates.Default);

        // No input layout is bound, so the three vertices drawn below carry no vertex buffer data.
        graphicsContext.AttachNullLayout(PrimitiveTopology.TriangleList);

        if (pipelineState.HasValue)
        {
          graphicsContext.SetPipelineState(pipelineState.Value);
        }
        else
        {
          // Created once per RenderOutput and then reused; passing an explicit pipelineState skips
          // creating it at all.
          if (shaders is null)
          {
            shaders = graphicsDevice.ShaderCollectionFactory.CreateShaderCollection
            (
              () => new BlitShaders(graphicsDevice),
              collectionStorage: SchaderCollectionStorage.PreferIsolated
            );
          }

          graphicsContext.SetPipelineState(shaders.GetDisplayPipeline(inputTextureView, true));
        }



        graphicsContext.WriteConstantBuffer(constantBuffer, new Vector4(drawOptions.Luminance));
        graphicsContext.ResourceBindings
          .AttachConstantBuffer(constantBuffer, 0, ResourceBindingStageFlags.Pixel);


        graphicsContext.ResourceBindings
          .AttachTextureReadView(inputTextureView, 0, ResourceBindingStageFlags.Pixel);

        graphicsContext.ResourceBindings
          .AttachSampler(graphicsDevice.RenderStates.Sampler.GetState(SamplerStatePreset.PointClamp), 0, ResourceBindingStageFlags.Pixel);



        graphicsContext.DrawPoints(3);



        // Unbinds the texture from pixel slot 0 so it is not left attached after this draw.
        graphicsContext.ResourceBindings.DetachResourceReadView(0, ResourceBindingStageFlags.Pixel);



        // Each push above is matched by a pop here, which restores the caller's frame buffer and
        // render state.
        graphicsContext.PopFrameBuffer();

        graphicsContext.PopState();
      }
      else if (drawOptions.ClearIfNullTexture)
      {
        graphicsContext.ClearRenderTarget(renderView, drawOptions.ClearColor);
      }
    }



    public void DrawRenderFunctions
      (
        Direct3D11GraphicsContext graphicsContext,
        IReadOnlyList<RenderFunction> renderFunctions
      )
    {
      // An empty list does nothing at all, not even a frame buffer push.
      if (renderFunctions.Count != 0)
      {
        graphicsContext.PushFrameBuffer(frameBuffer);

        graphicsContext.PushState(graphicsDevice.RenderStates.Default);


        // Functions run in list order, each drawing into this output's frame buffer with the
        // default render states.
        for (int i = 0; i < renderFunctions.Count; i++)
        {
          renderFunctions[i](graphicsContext);
        }


        graphicsContext.PopFrameBuffer();

        graphicsContext.PopState();
      }
    }


    /// <summary>
    /// shaders may still be null here if no default pipeline was ever needed; then there is
    /// nothing to release.
    /// </summary>
    public void Dispose()
    {
      if (shaders is not null)
        graphicsDevice.ShaderCollectionFactory.Release(shaders);
    }
  }
}
