/*
 * Renders a scene in a single forward pass into a ForwardFrameBuffer that the renderer owns, and
 * returns the final image. RenderScene records work on the device's command encoder, partly as
 * enqueued delegates that receive the context when they execute. A setup step binds buffers, the
 * camera, culled lights, a shadow sampler and environment maps. An optional depth prepass fills
 * depth, the opaque pass draws the layers, and transparent drawing and post-processors run as one
 * command chain before the editor and overlay passes. The frame buffer persists between frames and
 * is rebuilt only when its size, sample count or format changes.
 */
using System;
using SeldaVik.Core.Graphics;
using SeldaVik.Graphics.Direct3D11.LayerRenderer;
using SharpDX;
using SharpDX.DXGI;
using SharpDX.Mathematics.Interop;
using static SeldaVik.Core.Utilities;
using Buffer = SharpDX.Direct3D11.Buffer;
using Device = SharpDX.Direct3D11.Device;

namespace SeldaVik.Graphics.Direct3D11.SceneRenderer
{
    using Color4 = Color4;
    using DepthStencilState = SharpDX.Direct3D11.DepthStencilState;
    using SamplerStateDescription = SharpDX.Direct3D11.SamplerStateDescription;
    using SamplerState = SharpDX.Direct3D11.SamplerState;


    public class SceneForwardRenderer : ISceneRenderer, IDisposable
    {
        private Direct3D11GraphicsDevice graphicsDevice;
        
        
        private RenderLayerContext layerContext;
  
        private SceneLightProcessor lightProcessor;
        private ScenePostProcessorRegisterContext postProcessorRegister;
        private ScenePostProcessorContext postProcessorContext;
        private ForwardFrameBuffer frameBuffer;

        public ForwardFrameBuffer FrameBuffer  => frameBuffer;
        
        private CameraBinder cameraBinder = new CameraBinder();
        private DrawTransparentObjectsUnit transparentUnit;
        
        /// <summary>
        /// Reused whenever renderData carries no camera.
        /// </summary>
        private Camera defaultCamera = new Camera();
        private OverlayRenderPass overlayPass;

        /// <summary>
        /// Re-pointed each frame at the view that holds the latest color image.
        /// </summary>
        private FrameBufferView editorFrameBuffer = FrameBufferView.Null;
        private FrameBufferView overlayFrameBuffer = FrameBufferView.Null;

        public SceneForwardRenderer( Direct3D11GraphicsDevice graphicsDevice )
        {
            if( graphicsDevice == null ) throw new ArgumentNullException( nameof(graphicsDevice) );

            this.graphicsDevice = graphicsDevice;

            layerContext = new RenderLayerContext( this.graphicsDevice , this.graphicsDevice.GraphicsContext );
            
            lightProcessor = new SceneLightProcessor( this.graphicsDevice );
            postProcessorRegister = new ScenePostProcessorRegisterContext();
            postProcessorContext = new ScenePostProcessorContext( this.graphicsDevice );
            transparentUnit = new DrawTransparentObjectsUnit( this.graphicsDevice );
            overlayPass = new OverlayRenderPass( this.graphicsDevice );
        }
        
        /// <summary>
        /// Does nothing; every setup step for this renderer happens in RenderScene.
        /// </summary>
        public void PrepareScene( SceneRenderData renderData )
        {
        }

        public Texture2dReadView RenderScene( SceneRenderData renderData )
        {
            this.graphicsDevice.CommandEncoder.PushGroupNameOnly("Render Forward");

            // HDR output uses a 16-bit float RGBA target, otherwise 8-bit normalized RGBA.
            // Switching PreferHdr between frames rebuilds the frame buffer.
            var renderFormat = renderData.renderOptions.PreferHdr ? Format.R16G16B16A16_Float : Format.R8G8B8A8_UNorm;
                
            
            Core.Graphics.Camera camera = renderData.Camera ;
            int pixelWidth = renderData.RenderSize.Width ;
            int pixelHeight =  renderData.RenderSize.Height ;
            var sampleCount = renderData.SampleCount ;

            
            camera = camera != null ? camera : defaultCamera ;
            // A custom camera render size replaces the requested size for the frame buffer and all
            // views. For example, a 1280x720 request with a 256x256 custom size renders at
            // 256x256.
            if ( camera.Properties.UseCustomRenderSize )
            {
                pixelWidth = camera.Properties.CustomRenderSize.Width ;
                pixelHeight = camera.Properties.CustomRenderSize.Height ;
            }
            
            // Any change in width, height, sample count or format disposes the buffer through
            // ReleaseResources, so the next block builds a replacement; otherwise the existing
            // buffer is reused.
            if( frameBuffer != null )
            {
                if( frameBuffer.Size.Width != pixelWidth || frameBuffer.Size.Height != pixelHeight || frameBuffer.SampleCount != sampleCount || renderFormat != frameBuffer.Format  )
                {
                    ReleaseResources();
                }

            }
            
            if( frameBuffer == null )
            {
                frameBuffer = new ForwardFrameBuffer(graphicsDevice, new Size2(pixelWidth,pixelHeight) , sampleCount , true, renderFormat );
            }
            
            this.editorFrameBuffer.SetSize( pixelWidth , pixelHeight );
            this.overlayFrameBuffer.SetSize( pixelWidth , pixelHeight );
  
            
            // The delegate captures the locals and renderData, so it uses this frame's size,
            // camera and lights whenever the encoder runs it.
            graphicsDevice.CommandEncoder.EnqueueRenderCommandDelegate("Render Forward - Prepare data", (ctx) =>
            {
                layerContext.AttachBuffers( ctx );
                layerContext.SetFrameBufferSize( ctx, new Size2( pixelWidth, pixelHeight ) );

                // Camera
 
                layerContext.RenderView = frameBuffer.RenderView ;
                cameraBinder.Begin( ctx , layerContext, camera, frameBuffer.Size, camera.AutoAspectRatio);

                // Lights are culled against the camera frustum before they are bound and written
                // for the shaders.
                lightProcessor.ApplyCulledLights( renderData.lights ,camera.Frustum);
                lightProcessor.Attach( ctx );
                lightProcessor.Write( ctx );
                
                var forwardShadowSampler = graphicsDevice.RenderStates.Sampler.GetState( SamplerStatePreset.PointComparisonShadowSampler );
                
                ctx.ResourceBindings.AttachSampler( forwardShadowSampler , 15 ,ResourceBindingStageFlags.Pixel);

                // Environment slots 80 and 81 are detached in the End Opaque delegate, even when
                // nothing was bound to them here.
                if( renderData.environmentMap != null )
                {
                    ctx.ResourceBindings.AttachTextureReadView( renderData.environmentMap , 80 ,ResourceBindingStageFlags.Pixel ); // Binding.
                }

                if( renderData.irradianceMap != null )
                {
                    ctx.ResourceBindings.AttachTextureReadView( renderData.irradianceMap , 81 ,ResourceBindingStageFlags.Pixel ); // Binding.
                }
            });
            

            // Depth pre pass 
            
            if ( renderData.renderOptions.EnableDepthPrepass )
            {
                // Clears depth to 1.0 and draws the opaque layers in the DepthPrepass phase, so
                // depth is filled before the opaque pass.
                frameBuffer.BeginDepthPass( layerContext.GraphicsContext, 1.0f );

                layerContext.RenderPhase = RenderPhaseType.DepthPrepass;

                renderData.opaqueLayers.RenderAll(graphicsDevice.CommandEncoder, layerContext);
                
                graphicsDevice.CommandEncoder.EnqueueRenderCommandDelegate("Render Forward - End depth pre pass" , ctx =>
                {
                    frameBuffer.EndPass( ctx );
                });
            }
            
            // When a prepass ran, null replaces the 1.0 depth clear value. This goes together with
            // the readonly 3D state pushed below.
            var clearDepth = renderData.renderOptions.EnableDepthPrepass ? (float?)null : 1.0f ;
            
            if ( renderData.renderOptions.EnableDepthPrepass )
            {
                // The pushed state is popped in the End Opaque delegate, which checks the same
                // option so the push and pop stay paired.
                graphicsDevice.CommandEncoder.EnqueueRenderCommandDelegate("Render Forward - Depth pre pass states" , ctx => {
                    ctx.PushState( graphicsDevice.RenderStates.Combined.GetState( RenderStatePreset.Default3dReadonly ) );
                });
            }
                // Opaque
            frameBuffer.BeginPass( layerContext.GraphicsContext , renderData.clearColor ,clearDepth );

            layerContext.RenderPhase = RenderPhaseType.Forward;

            
            this.graphicsDevice.CommandEncoder.PushGroupNameOnly("Opaque");
            renderData.opaqueLayers.RenderAll(graphicsDevice.CommandEncoder, layerContext);
            this.graphicsDevice.CommandEncoder.PopGroup();
            
            
            // Enqueued after the opaque layers, so the lights, the prepass state and the
            // environment slots stay bound while those layers draw.
            graphicsDevice.CommandEncoder.EnqueueRenderCommandDelegate("Render Forward - End Opaque" , (ctx ) => {
                frameBuffer.EndPass( ctx );
 
                if( renderData.renderOptions.EnableDepthPrepass )
                {
                    ctx.PopState();
                }    
                
                lightProcessor.Detach( ctx );
                ctx.ResourceBindings.DetachResourceReadView( 80 ,ResourceBindingStageFlags.Pixel );
                ctx.ResourceBindings.DetachResourceReadView( 81 ,ResourceBindingStageFlags.Pixel );
            });
            
            

            // Depth from the forward buffer is exposed to transparent and later passes, and
            // cleared again before returning.
            layerContext.DepthReadView = frameBuffer.DepthReadView;
  
            // The post-processor list is collected as given. The transparent unit is appended when
            // there are transparent slices.
            postProcessorRegister.BeginCollect( renderData.postProcessors );
            
            // transparent, translucent             
            if( renderData.transparentLayers != null && renderData.transparentLayers.SliceCount > 0  )
            {
                transparentUnit.RenderLayerContext =  layerContext;
                transparentUnit.TransparentLayers = renderData.transparentLayers ;
                postProcessorRegister.Register( transparentUnit );
            }

       
            
            
            
            Texture2dReadView finalReadView;
            Texture2dRenderView alphaMaskView;
            
            if( postProcessorRegister.Commands.Count > 0 )
            {
                // The forward path has no normal buffer, so null is passed for it. Color, depth,
                // stencil and readonly depth come from the frame buffer.
                postProcessorContext.SetSceneResult( camera , frameBuffer.ReadView 
                    ,null ,frameBuffer.DepthReadView ,frameBuffer.StencilReadView,frameBuffer.ReadonlyDepthView);

                postProcessorContext.Apply( graphicsDevice.GraphicsContext, postProcessorRegister.Commands , renderData.renderOptions.AutoOrderPostProcessors );
                
                
                // Editor and overlay draw onto the last view the chain wrote, with the frame
                // buffer's depth, and the texture behind that view is returned.
                this.editorFrameBuffer.DepthView = (SharpDX.Direct3D11.DepthStencilView)frameBuffer.DepthView;
                this.editorFrameBuffer.RenderTargets[0] = (SharpDX.Direct3D11.RenderTargetView)postProcessorContext.LastWriteView;

                this.overlayFrameBuffer.RenderTargets[0] = (SharpDX.Direct3D11.RenderTargetView)postProcessorContext.LastWriteView;

                
                finalReadView = postProcessorContext.CurrentTexture ;
                alphaMaskView = postProcessorContext.LastWriteView;
            }
            else
            {
                // Without commands, the frame buffer's own color view is both the draw target for
                // editor and overlay and the returned image.
                this.editorFrameBuffer.DepthView = (SharpDX.Direct3D11.DepthStencilView)frameBuffer.DepthView;
                this.editorFrameBuffer.RenderTargets[0] = (SharpDX.Direct3D11.RenderTargetView)frameBuffer.RenderView;

                this.overlayFrameBuffer.RenderTargets[0] = (SharpDX.Direct3D11.RenderTargetView)frameBuffer.RenderView;

                
                finalReadView = frameBuffer.ReadView;
                alphaMaskView = frameBuffer.RenderView;
            }
            
            
            if( renderData.IsEditorLayerEnabled )
            {
                this.graphicsDevice.CommandEncoder.PushGroupNameOnly("Editor");

                // Editor layers get no camera argument and no state preset.
                var singlePass = new LayerRenderPass( graphicsDevice ,this.editorFrameBuffer 
                    ,RenderPhaseType.Editor ,null , renderData.editorLayers ,null );
                
                singlePass.Apply( this.graphicsDevice.GraphicsContext ,layerContext );
                
                
                this.graphicsDevice.CommandEncoder.PopGroup();
            }
            
            
            // renderData goes by reference, so the overlay pass can change it. The pass also gets
            // the final read view and its render view.
            overlayPass.Apply( graphicsDevice.GraphicsContext, ref renderData, camera,layerContext, finalReadView , alphaMaskView , overlayFrameBuffer );
            

           
            // Undoes the camera binding made in the setup delegate; the outer Render Forward group
            // is closed last.
            cameraBinder.End( graphicsDevice.GraphicsContext, layerContext, camera );
            layerContext.DepthReadView = null;
            
            this.graphicsDevice.CommandEncoder.PopGroup();
            return finalReadView;
        }

        /// <summary>
        /// Disposes the frame buffer; RenderScene builds a new one when the field is null.
        /// </summary>
        public void ReleaseResources()
        {
            SafeDispose( ref frameBuffer );
        }
        
        public void Dispose()
        {
            ReleaseResources();
            SafeDispose( ref layerContext );
            SafeDispose( ref lightProcessor );
        }

        /// <summary>
        /// Valid only after RenderScene has created the frame buffer. Kinds other than depth and
        /// stencil return null, including emissive.
        /// </summary>
        public Texture2dReadView GetTexture( SceneTextureKind kind )
        {
            if( kind == SceneTextureKind.Depth )
            {
                return frameBuffer.DepthReadView ;
            }

            if( kind == SceneTextureKind.Stencil )
            {
                return frameBuffer.StencilReadView ;
            }
            
            return null ;
        }
    }
}
