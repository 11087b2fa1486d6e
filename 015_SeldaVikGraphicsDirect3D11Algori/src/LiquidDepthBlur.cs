/*
 * Runs a full-screen pixel pass that filters a depth texture, and optionally a color texture, into
 * render targets owned by this class. SetSize creates the targets, the write-only properties stage
 * blur settings in a local copy of the constant buffer, and Apply uploads them, draws one triangle
 * and restores the previous state and frame buffer. The shaders are passed in and are not disposed
 * here.
 */
using SeldaVik.Core.Graphics;
using SharpDX;
using SharpDX.Direct3D;
using SharpDX.DXGI;
using System;

namespace SeldaVik.Graphics.Direct3D11.Algorithms
{
    public class LiquidDepthBlur : IDisposable
    {
        /// <summary>
        /// Six floats, 24 bytes, in declaration order; the setters below write straight into the
        /// data field.
        /// </summary>
        private struct cbData
        {
            public float blurRadiusWorld;
            public float blurScale;
            public float blurFalloff;
            public float maxBlurRadius;
            public float manualBlend;
            public float thicknessFactor;
        }



        Direct3D11GraphicsDevice graphicsDevice;
        LiquidDepthShaders shaders;
        DynamicConstantBuffer dataBuffer;
        RenderState standard;

        RenderTargetWithReadView depthResult;
        RenderTargetWithReadView colorResult;



        public Texture2dReadView Depth => depthResult.ReadView;
        /// <summary>
        /// Null-conditional, so this gives null before SetSize, where Depth would throw instead.
        /// </summary>
        public Texture2dReadView Color => colorResult?.ReadView;


        cbData data;


        /// <summary>
        /// Write-only; values reach the GPU only at the next Apply, and values never set stay zero.
        /// </summary>
        public float WorldRadius { set => data.blurRadiusWorld = value; }
        public float Scale { set => data.blurScale = value; }
        public float FallOff { set => data.blurFalloff = value; }
        public float MaxRadius { set => data.maxBlurRadius = value; }
        public float ManualBlend { set => data.manualBlend = value; }
        public float ThicknessFactor { set => data.thicknessFactor = value; }

        public LiquidDepthBlur(Direct3D11GraphicsDevice graphicsDevice, LiquidDepthShaders shaders)
        {
            this.graphicsDevice = graphicsDevice;
            this.shaders = shaders;

            dataBuffer = graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer<cbData>();

            // The Solid2d state is fetched once and pushed around each draw.
            standard = graphicsDevice.RenderStates.Combined.GetState(RenderStatePreset.Solid2d);
        }

        public void SetSize(Direct3D11GraphicsContext graphicsContext,SharpDX.Size2 size)
        {
            // Only the depth target's size is checked, but both targets are disposed and rebuilt
            // together, so their sizes always match.
            if(depthResult!=null&&depthResult.RenderView.Size!=size)
            {
                SeldaVik.Core.Utilities.SafeDispose(ref depthResult);
                SeldaVik.Core.Utilities.SafeDispose(ref colorResult);
            }
            if (depthResult == null)
            {
                // Depth goes to a single-channel 32-bit float target and color to 8-bit normalized
                // RGBA, neither multisampled.
                using (var depthTemp = graphicsDevice.ResourceFactory.CreateRenderTarget(size, Format.R32_Float, false, MsaaSampleCount.One))
                    depthResult = RenderTargetWithReadView.FromRenderTarget(depthTemp, false);
                using (var colorTemp = graphicsDevice.ResourceFactory.CreateRenderTarget(size, Format.R8G8B8A8_UNorm, false, MsaaSampleCount.One))
                    colorResult = RenderTargetWithReadView.FromRenderTarget(colorTemp, false);
            }
        }

        /// <summary>
        /// Needs SetSize first; a null colorTexture selects the depth-only pixel shader and binds
        /// only the depth target.
        /// </summary>
        public void Apply(Direct3D11GraphicsContext graphicsContext, Texture2dReadView depthTexture,Texture2dReadView colorTexture)
        {
            var dc = (SharpDX.Direct3D11.DeviceContext)graphicsContext;
            //ensure your target is not null!
          

            //the constant buffer:
            graphicsContext.WriteConstantBuffer(dataBuffer, ref data);
            graphicsContext.ResourceBindings.AttachConstantBuffer(dataBuffer, 0, ResourceBindingStageFlags.Pixel);
            graphicsContext.ResourceBindings.AttachSampler(graphicsDevice.RenderStates.Sampler.GetState(SamplerStatePreset.LinearClamp), 0, ResourceBindingStageFlags.Pixel);

            // No input layout or vertex buffer: three vertices drawn as a triangle list make one
            // triangle whose positions the vertex shader must produce.
            graphicsContext.AttachNullLayout(PrimitiveTopology.TriangleList);
        
            graphicsContext.PushState(standard);
            var doPresentColor = colorTexture != null;
            graphicsContext.SetPipelineState(shaders.GetPipeline(doPresentColor));
            graphicsContext.ResourceBindings.AttachTextureReadView(depthTexture, 0, ResourceBindingStageFlags.Pixel);
            if (doPresentColor)
            {
                graphicsContext.ResourceBindings.AttachTextureReadView(colorTexture, 1, ResourceBindingStageFlags.Pixel);
                // Depth goes to render target 0 and color to render target 1.
                graphicsContext.PushFrameBuffer(FrameBufferView.FromRenderViews(depthResult.RenderView, colorResult.RenderView));
            }
            else
            graphicsContext.PushFrameBuffer(depthResult.FrameBuffer);
            graphicsContext.DrawPoints(3, 0);
            graphicsContext.PopState();
            graphicsContext.PopFrameBuffer();

            // Unbinds both inputs so the caller can render into those textures afterwards.
            graphicsContext.ResourceBindings.DetachResourceReadViews(0, 2, ResourceBindingStageFlags.Pixel);
        }



        public void Dispose()
        {
            SeldaVik.Core.Utilities.SafeDispose(ref dataBuffer);
            SeldaVik.Core.Utilities.SafeDispose(ref depthResult);
            SeldaVik.Core.Utilities.SafeDispose(ref colorResult);
        }



    }
}
