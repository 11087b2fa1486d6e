/*
 * Runs one forward-rendered opaque pass into a ForwardFrameBuffer that the renderer owns.
 * SetTargetBuffer must run first to create or resize the buffer. BeginOpaquePass then sizes and
 * binds the layer buffers, clears the frame buffer, begins its pass and binds the camera. The
 * caller draws, then calls EndOpaquePass and finally DetachCamera to undo the camera binding. The
 * depth and output views expose the buffer's contents to later passes.
 */
using System;
using SeldaVik.Core.Graphics;
using SeldaVik.Graphics.Direct3D11.LayerRenderer;
using SharpDX;
using SharpDX.DXGI;
using SharpDX.Mathematics.Interop;
using static SeldaVik.Core.Utilities;

namespace SeldaVik.Graphics.Direct3D11.SceneRenderer
{
    using Color4 = Color4;
    using DepthStencilState = SharpDX.Direct3D11.DepthStencilState;
    using Buffer = SharpDX.Direct3D11.Buffer;

    public class ForwardRenderer
    {
        private Direct3D11GraphicsDevice graphicsDevice;
        private Direct3D11GraphicsContext graphicsContext;
        
        private SceneLightProcessor lightProcessor;
        private ScenePostProcessorRegisterContext postProcessorRegister;
        private ScenePostProcessorContext postProcessorContext;
        
        public ForwardFrameBuffer frameBuffer;
        public Texture2dReadView DepthReadView => frameBuffer.DepthReadView ;
        public Texture2dReadView OutputView => frameBuffer.ReadView;
        
        private CameraBinder cameraBinder = new CameraBinder();

        public ForwardRenderer( Direct3D11GraphicsDevice graphicsDevice )
        {
            if( graphicsDevice == null ) throw new ArgumentNullException( nameof(graphicsDevice) );

            this.graphicsDevice = graphicsDevice;
            this.graphicsContext = graphicsDevice.GraphicsContext;
            
            lightProcessor = new SceneLightProcessor( this.graphicsDevice );
            postProcessorRegister = new ScenePostProcessorRegisterContext();
            postProcessorContext = new ScenePostProcessorContext( this.graphicsDevice );
        }
        
        /// <summary>
        /// Keeps the current buffer when size, sample count and format all match. Any difference
        /// disposes it and builds a new one with the requested settings: a resize from 1280x720 to
        /// 1920x1080 recreates it, while a repeat call with equal values keeps it.
        /// </summary>
        public void SetTargetBuffer( Size2 size, MsaaSampleCount sampleCount ,Format format )
        {
            if( frameBuffer != null )
            {
                if( frameBuffer.Size != size || frameBuffer.SampleCount != sampleCount || format != frameBuffer.Format  )
                {
                    frameBuffer.Dispose();
                    frameBuffer = null;
                }

            }
            
            if( frameBuffer == null )
            {
                frameBuffer = new ForwardFrameBuffer(graphicsDevice, size , sampleCount , true, format );
            }
        }

 
        /// <summary>
        /// Needs a frame buffer from SetTargetBuffer. Clears color to black and depth to 1.0, then
        /// binds the camera against the frame buffer size.
        /// </summary>
        public void BeginOpaquePass( RenderLayerContext layerContext , Core.Graphics.Camera camera )
        {
            layerContext.RenderPhase = RenderPhaseType.Forward ;
            
            // Prepare frame buffer
            
            layerContext.SetFrameBufferSize( graphicsContext, frameBuffer.Size );
            layerContext.AttachBuffers( graphicsContext );
            
            frameBuffer.BeginPass( layerContext.GraphicsContext , Color4.Black , 1.0f );

            
            // Prepare camera
            
            
            // camera
            cameraBinder.Begin( graphicsContext, layerContext, camera, frameBuffer.Size, camera.AutoAspectRatio );
            
            // For parameters access.
            
            layerContext.PushCamera(graphicsContext ,camera);
        }

        public void EndOpaquePass( RenderLayerContext layerContext )
        {
            frameBuffer.EndPass( layerContext.GraphicsContext );
        }

        /// <summary>
        /// Reverses the cameraBinder.Begin done in BeginOpaquePass; call it with the same camera
        /// after EndOpaquePass.
        /// </summary>
        public void DetachCamera( RenderLayerContext layerContext , Core.Graphics.Camera camera )
        {
            cameraBinder.End( graphicsContext, layerContext, camera );
        }


        public void Dispose()
        {
            frameBuffer.Dispose();
        }
    }
}
