/*
 * Renders a scene through a deferred pipeline and returns the texture that holds the final image.
 * RenderScene fills the G-buffers from the opaque layers and, when alpha-mask layers exist, draws
 * an alpha-mask target. Unless rendering unlit, it attaches lights and applies shading.
 * Transparent drawing and post-processors then run as one command chain, and the editor and
 * overlay passes draw onto whichever view holds the latest result. Every pass shares the layer
 * context, which carries the depth view and opacity mask between them; both are cleared again at
 * the end of each frame.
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
    using DepthStencil = SeldaVik.Core.Graphics.DepthStencilStatePreset;
    using Color4 = Color4;
    using DepthStencilDescription = SharpDX.Direct3D11.DepthStencilStateDescription;
    using DepthState = SharpDX.Direct3D11.DepthStencilState;
    using SamplerStateDescription = SharpDX.Direct3D11.SamplerStateDescription;
    using SamplerState = SharpDX.Direct3D11.SamplerState;

    public class SceneDefferedRenderer : ISceneRenderer, IDisposable
    {
        private Direct3D11GraphicsDevice graphicsDevice;
        private Direct3D11GraphicsContext graphicsContext;

        private RenderLayerContext layerContext;
        private DefferedLightsShaders lightShaders;
        private DefferedLightsShadersRayDepth lightShadersRayDepth;
        private ScenePostProcessorRegisterContext postProcessorRegister;
        private ScenePostProcessorContext postProcessorContext;
        private DefferedRenderer renderer;
        private DrawTransparentObjectsUnit transparentUnit;
        private RenderState defaultState;
        
        public DefferedFrameBuffer GBuffers => renderer.GBuffers;
        private SceneRenderOptions renderOptions;
        private Texture2dReadView finalOutput;
        private OverlayRenderPass overlayPass;

        /// <summary>
        /// The editor and overlay targets are resized to the render size and re-pointed each frame
        /// at the view that holds the latest image.
        /// </summary>
        private FrameBufferView editorFrameBuffer = FrameBufferView.Null;
        private FrameBufferView overlayFrameBuffer = FrameBufferView.Null;
        
        private Camera defaultCamera = new Camera();
        public SceneDefferedRenderer( Direct3D11GraphicsDevice graphicsDevice )
        {
            if( graphicsDevice == null ) throw new ArgumentNullException( nameof( graphicsDevice ) );

            this.graphicsDevice = graphicsDevice;
            this.graphicsContext = graphicsDevice.GraphicsContext;

            layerContext = new RenderLayerContext( this.graphicsDevice, graphicsContext );
            
            postProcessorRegister = new ScenePostProcessorRegisterContext();
            postProcessorContext = new ScenePostProcessorContext( this.graphicsDevice );
            
            lightShaders = this.graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<DefferedLightsShaders>(
                () => new DefferedLightsShaders(graphicsDevice) ) ;
            
            
            lightShadersRayDepth = this.graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<DefferedLightsShadersRayDepth>(
                () => new DefferedLightsShadersRayDepth(graphicsDevice) );

            renderer = new DefferedRenderer( graphicsDevice, 
                lightShaders: lightShaders, lightShadersRayDepth: lightShadersRayDepth, 
                stencilStates: new StencilTestStates(this.graphicsDevice) );

            transparentUnit = new DrawTransparentObjectsUnit( this.graphicsDevice );

            // Edits a clone so that replacing its depth-stencil state and reference does not
            // change the device's default state object.
            defaultState = this.graphicsDevice.RenderStates.Default.Clone();
            defaultState.DepthStencil =
                this.graphicsDevice.RenderStates.DepthStencil.GetState( DepthStencil.NoDepthStencilEqual );
            defaultState.DepthStencilReference = 1 ;

            overlayPass = new OverlayRenderPass( this.graphicsDevice );
        }

        /// <summary>
        /// Lets the renderer set up lights and shadows before RenderScene. A missing camera is
        /// replaced by a fresh Camera, which is a different instance from the one RenderScene
        /// creates.
        /// </summary>
        public void PrepareScene( SceneRenderData renderData )
        {
            var camera = renderData.Camera != null ? renderData.Camera : new Camera();
            
            layerContext.AttachBuffers( graphicsContext );
            renderer.SetupLightsAndShadows( camera , renderData.lights , renderData.opaqueLayers , layerContext );
        }
        
        public Texture2dReadView RenderScene( SceneRenderData renderData )
        {
            var camera = renderData.Camera != null ? renderData.Camera : new Camera();

            // A custom render size on the camera replaces the requested size. For example, a
            // 1920x1080 request with a 512x512 custom size renders and returns a 512x512 image.
            var pixelSize = renderData.RenderSize ;
            if ( camera.Properties.UseCustomRenderSize )
            {
                pixelSize.Width = camera.Properties.CustomRenderSize.Width ;
                pixelSize.Height = camera.Properties.CustomRenderSize.Height ;
            }
            
            this.renderOptions = renderData.renderOptions ;
 
            // The G-buffers and both auxiliary frame buffers get the same pixel size, so the
            // editor pass can share the G-buffer depth.
            renderer.SetTargetBuffer( pixelSize );
            this.editorFrameBuffer.SetSize( pixelSize );
            this.overlayFrameBuffer.SetSize( pixelSize );
            
            renderer.densityVolumes = renderData.densityVolumes ;
            renderer.lightMaps = renderData.lightMaps ;

#region GBuffers
            
            // The outer debug group is closed just before DetachGBuffers at the end; the nested
            // GBuffers group closes after EndGBufferPass.
            this.graphicsDevice.CommandEncoder.PushGroupNameOnly("Deffered renderer");
            
            this.graphicsDevice.CommandEncoder.PushGroupNameOnly("GBuffers");

            renderer.BeginGBufferPass( graphicsDevice.GraphicsContext, layerContext, camera );
            
            // Opaque layers draw with defaultState pushed, and the pop restores the previous state
            // before EndGBufferPass.
            this.graphicsContext.PushState( defaultState );
            
            renderData.opaqueLayers.RenderAll(graphicsDevice.CommandEncoder, layerContext );
            
            this.graphicsContext.PopState();
            
            renderer.EndGBufferPass( graphicsDevice.GraphicsContext , layerContext);

            graphicsDevice.CommandEncoder.PopGroup();
#endregion

            // Set only when alpha-mask layers exist. The lock is released and the opacity mask
            // cleared only after every following pass has run.
            ResourcePoolEntry< RenderTargetWithReadView ,RenderTargetDesc> alphaMaskTarget = null;
            Texture2dRenderView alphaMaskView;
            
            if( renderData.alphaMaskLayers.HasValidElement()  )
            {
                // A single-channel 8-bit target at the render size, without mips. It is cleared to
                // white and then drawn by the alpha layers over the G-buffer depth, so pixels that
                // no alpha layer covers keep full value.
                alphaMaskTarget = graphicsDevice.ResourceCache.LockRenderTarget(new RenderTargetDesc()
                {
                    Format = Format.R8_UNorm,
                    IsComputeVisible = false,
                    MipChain = false,
                    MipChainSliceAccess = false,
                    Size = pixelSize,
                });
                
                var singlePassFrameBuffer = FrameBufferView.FromDepthAndRenderViews( GBuffers.DepthWriteView ,new []{alphaMaskTarget.Resource.RenderView});
                layerContext.GraphicsContext.ClearRenderTarget( alphaMaskTarget.Resource.RenderView , Color4.White );
                var alphaMaskPass = new LayerRenderPass( graphicsDevice ,singlePassFrameBuffer 
                    ,RenderPhaseType.Alpha
                    ,camera , renderData.alphaMaskLayers ,graphicsDevice.RenderStates.Combined.GetState( RenderStatePreset.Default3d ));

                alphaMaskPass.Apply( this.graphicsDevice.GraphicsContext ,layerContext );
                
                // Exposes the mask to later passes through the layer context until it is unlocked
                // below.
                layerContext.OpacityMask = alphaMaskTarget.Resource.ReadView;
            }
            
            // With ForceUnlit, lights and shading are skipped; the diffuse buffer stands in for
            // the shaded result below.
            if( !renderOptions.ForceUnlit )
            {
                graphicsDevice.CommandEncoder.PushGroupNameOnly("Attach Lights");

                renderer.AttachLights(graphicsDevice.GraphicsContext,renderData.opaqueLayers,
                    layerContext , renderData.lights , camera.Frustum );
                
                graphicsDevice.CommandEncoder.PopGroup();
            
            
                graphicsDevice.CommandEncoder.PushGroupNameOnly("Apply Shading");

                renderer.ApplyShading( renderData.environmentMap , renderData.irradianceMap , renderOptions );
                
                graphicsDevice.CommandEncoder.PopGroup();
            }
            
            
            
            // Later passes read scene depth from the G-buffer; this is reset to null at the end of
            // the frame.
            layerContext.DepthReadView = GBuffers.DepthReadView;
            
  
            // Starts a fresh command list for this frame. The transparent unit is appended to it
            // below, and all registered commands run together in postProcessorContext.Apply.
            postProcessorRegister.BeginCollect( renderData.renderOptions.EnablePostProcessors ? renderData.postProcessors : Array.Empty<ScenePostProcessorDelegate>() );

            if( renderData.transparentLayers.HasValidElement() )
            {
                // Registered as a post-processing command, so it runs inside that chain and
                // receives the scene result set below. It reads layers and depth through the
                // shared layer context.
                transparentUnit.RenderLayerContext =  layerContext;
                transparentUnit.TransparentLayers = renderData.transparentLayers ;
                postProcessorRegister.Register( transparentUnit );
            }

       
            // Post-processing runs only when at least one command is registered. With
            // post-processors disabled none is collected, so a registered transparent unit runs
            // alone.
            if( postProcessorRegister.Commands.Count > 0 )
            {
                // Unlit frames skip shading, so the diffuse G-buffer view is passed as the scene
                // color instead. Normals, depth and stencil come from the G-buffer either way.
                if( !renderOptions.ForceUnlit )
                {
                    postProcessorContext.SetSceneResult( camera , renderer.ShadedTexture 
                        ,renderer.GBuffers.NormalOcclusionView ,renderer.GBuffers.DepthReadView
                        ,renderer.GBuffers.StencilReadView,renderer.GBuffers.ReadonlyDepthView);
                }
                else
                {
                    postProcessorContext.SetSceneResult( camera , renderer.GBuffers.DiffuseRoughView
                        ,renderer.GBuffers.NormalOcclusionView ,renderer.GBuffers.DepthReadView
                        ,renderer.GBuffers.StencilReadView,renderer.GBuffers.ReadonlyDepthView );
                }
                    
                postProcessorContext.EmissiveTexture = renderer.GBuffers.EmissiveView;
                postProcessorContext.Apply( graphicsContext, postProcessorRegister.Commands , renderData.renderOptions.AutoOrderPostProcessors);

                
                // After the chain, editor and overlay draw into the chain's last written view,
                // with the G-buffer depth, and that view's texture becomes the returned image.
                this.editorFrameBuffer.DepthView = (SharpDX.Direct3D11.DepthStencilView)renderer.GBuffers.DepthWriteView;
                this.editorFrameBuffer.RenderTargets[0] = postProcessorContext.LastWriteView;
                
                this.overlayFrameBuffer.RenderTargets[0] = postProcessorContext.LastWriteView;
                
                finalOutput = postProcessorContext.CurrentTexture ;
                // alphaMaskView now holds the render view of the final image, which the overlay
                // pass receives along with finalOutput.
                alphaMaskView = postProcessorContext.LastWriteView;
            }
            else
            {
                // Without post-processing commands, the shaded texture is both the draw target for
                // editor and overlay and the returned image.
                this.editorFrameBuffer.DepthView = (SharpDX.Direct3D11.DepthStencilView)renderer.GBuffers.DepthWriteView;
                this.editorFrameBuffer.RenderTargets[0] = renderer.ShadedTextureWriteView;
                
                this.overlayFrameBuffer.RenderTargets[0] = renderer.ShadedTextureWriteView;
                
                // When unlit, the diffuse buffer is copied into the shaded texture, so the editor
                // and overlay layers below draw on top of it.
                if( renderOptions.ForceUnlit )
                {
                    graphicsContext.Copy( renderer.GBuffers.DiffuseRoughView , renderer.ShadedTextureWriteView );
                }
                finalOutput = renderer.ShadedTexture ;
                alphaMaskView = renderer.ShadedTextureWriteView;
            }

 
 
            renderer.DetachLights( graphicsContext );

            // Editor layers draw with no camera argument and no state preset, into
            // editorFrameBuffer, which pairs the final color view with the G-buffer depth.
            if( renderData.IsEditorLayerEnabled )
            {
                var singlePass = new LayerRenderPass( graphicsDevice ,this.editorFrameBuffer 
                    ,RenderPhaseType.Editor ,null , renderData.editorLayers ,null );
                
                singlePass.Apply( this.graphicsDevice.GraphicsContext ,layerContext );
            }
            

            // The overlay pass gets the final read view and its matching render view. renderData
            // goes by reference, so the pass can change it.
            overlayPass.Apply(graphicsContext, ref renderData, camera,layerContext, finalOutput , alphaMaskView , overlayFrameBuffer );
 
            // Teardown runs in reverse of setup: the camera, then the outer debug group, then the
            // G-buffers, and finally the alpha-mask target is released.
            renderer.DetachCamera( graphicsDevice.GraphicsContext , layerContext, camera  );

            this.graphicsDevice.CommandEncoder.PopGroup();
            renderer.DetachGBuffers( graphicsDevice.GraphicsContext );

            // Releases the lock taken from ResourceCache. Clearing the opacity mask keeps a later
            // frame without alpha layers from seeing this frame's mask.
            if( alphaMaskTarget != null )
            {
                alphaMaskTarget.Unlock();
                alphaMaskTarget = null;
                layerContext.OpacityMask = null ;
            }
      
            layerContext.DepthReadView = null;


            return finalOutput;
        }

        /// <summary>
        /// Releases the deferred renderer and the layer context, then hands both shader collections
        /// back to the factory that created them.
        /// </summary>
        public void Dispose()
        {
            SafeDispose(ref renderer );
            SafeDispose(ref layerContext );
            graphicsDevice.ShaderCollectionFactory.Release( lightShaders );
            graphicsDevice.ShaderCollectionFactory.Release( lightShadersRayDepth );
        }

        /// <summary>
        /// Maps a texture kind to a G-buffer view; any other kind returns null.
        /// </summary>
        public Texture2dReadView GetTexture( SceneTextureKind kind )
        {
            if( kind == SceneTextureKind.Depth )
            {
                return renderer.GBuffers.DepthReadView ;
            }

            if( kind == SceneTextureKind.Stencil )
            {
                return renderer.GBuffers.StencilReadView ;
            }

            if( kind == SceneTextureKind.Emissive )
            {
                return renderer.GBuffers.EmissiveView ;
            }
            
            return null ;
        }
    }
}
