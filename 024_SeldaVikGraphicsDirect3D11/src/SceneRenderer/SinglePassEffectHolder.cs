/*
 * Renders one full-screen pass from an input texture into a render target it owns and returns that
 * target's read view. The target is R8G8B8A8_UNorm and is recreated only when the requested size
 * changes. Apply sets no pipeline state, so the caller binds the shaders first. Every call returns
 * the same read view, so each Apply overwrites the previous result.
 */
using System;

namespace SeldaVik.Graphics.Direct3D11.SceneRenderer
{
    public class SinglePassEffectHolder : IDisposable
    {
        private Direct3D11GraphicsDevice graphicsDevice;
        private Texture2dRenderView renderView;
        private Texture2dReadView readView;
        private FrameBufferView frameBuffer;
        private RenderState renderState;

        public Texture2dReadView ReadView { get { return this.readView; } }
        public Texture2dRenderView RenderView { get { return this.renderView; } }

        public SinglePassEffectHolder( Direct3D11GraphicsDevice graphicsDevice )
        {
            this.graphicsDevice = graphicsDevice;
            this.renderState = graphicsDevice.RenderStates.Combined.GetState( Core.Graphics.RenderStatePreset.Solid2d );
        }

        /// <summary>
        /// Needs SetSize or Apply to have run first, because renderView is null until then.
        /// </summary>
        public void Clear( SharpDX.Color4 color )
        {
            this.graphicsDevice.GraphicsContext.ClearRenderTarget( this.renderView, ref color );
        }

        public FrameBufferView FrameBuffer { get { return this.frameBuffer; } }


        public void SetSize( SharpDX.Size2 outputSize )
        {
            // A size change disposes both views, so the block below recreates them at the new
            // size.
            if( this.renderView != null && outputSize != this.renderView.Size )
            {
                this.renderView.Dispose();
                this.readView.Dispose();
                this.readView = null;
                this.renderView = null;
            }

            if( this.renderView == null )
            {
                // The two views are kept, while the RenderTarget2d wrapper is disposed at the end
                // of the using block.
                using( var renderTarget = RenderTarget2d.SingleMip( this.graphicsDevice, outputSize, SharpDX.DXGI.Format.R8G8B8A8_UNorm, false ) )
                {
                    this.readView = renderTarget.AcquireReadView();
                    this.renderView = renderTarget.AcquireRenderView();
                    this.frameBuffer = new FrameBufferView( renderView );
                }
            }
        }

        public Texture2dReadView Apply( Texture2dReadView inputView, SharpDX.Size2? outputSize = null, RenderState customRenderState = null )
        {
            // Without an output size the target matches the input, e.g. a 640x360 input gives a
            // 640x360 target.
            outputSize = outputSize.HasValue ? outputSize : inputView.Size;
            SetSize( outputSize.Value );

            var graphicsContext = graphicsDevice.GraphicsContext;
            graphicsContext.AttachNullLayout( SharpDX.Direct3D.PrimitiveTopology.TriangleList );
            graphicsContext.PushFrameBuffer( this.frameBuffer );

            // A custom state replaces the Solid2d default for this draw only, and it is popped at
            // the end.
            if( customRenderState != null )
                graphicsContext.PushState( customRenderState );
            else
                graphicsContext.PushState( this.renderState );

            graphicsContext.ResourceBindings.AttachTextureReadView( inputView, 0, ResourceBindingStageFlags.Pixel );

            graphicsContext.DrawPoints( 3 );

            graphicsContext.ResourceBindings.DetachResourceReadView( 0, ResourceBindingStageFlags.Pixel );

            graphicsContext.PopFrameBuffer();
            graphicsContext.PopState();

            return readView;
        }

        public void Dispose()
        {
            if( readView != null )
            {
                readView.Dispose();
                readView = null;
            }
            if( renderView != null )
            {
                renderView.Dispose();
                renderView = null;
            }
        }
    }
}
