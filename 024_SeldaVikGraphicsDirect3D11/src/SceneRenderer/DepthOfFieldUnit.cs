/*
 * Builds a depth-of-field image from the scene colour and depth in two stages. A first full-screen
 * draw writes linear depth and a circle-of-confusion value into two R32_Float targets at the
 * input's size. Those targets are handed to the processor context as shared resources and bound
 * for the blur. The blur then runs either once, input to output, or twice through a temporary
 * target of the input's format. A single Vector4 constant buffer, created in the constructor and
 * disposed in Dispose, carries the input size and blur size to the shaders.
 */
using System;
using SeldaVik.Core.Collections;
using SeldaVik.Core.Graphics;
using SharpDX;
using SharpDX.DXGI;
using SharpDX.Direct3D11;
using SeldaVik.Graphics.Direct3D11.LayerRenderer;
using SharpDX.Direct3D;
using SeldaVik.Core;

namespace SeldaVik.Graphics.Direct3D11.SceneRenderer
{
    /// <summary>
    /// Owns one constant buffer and two shader collections, all created in the constructor and
    /// given back in Dispose; render targets are taken from the device cache per Apply.
    /// </summary>
    public class DepthOfFieldUnit : IScenePostProcessorUnit, IDisposable
    {
        /// <summary>
        /// effect properties
        /// </summary>
        public class Properties
        {
            /// <summary>
            /// When true, Apply blurs input into a temporary target and then into the output (two
            /// draws); when false a single draw goes from input straight to the output.
            /// </summary>
            public bool UseTwoPass = true;
            /// <summary>
            /// Copied into the Z component of the blur constants on every Apply; no clamping or
            /// range check is made here.
            /// </summary>
            public float blurSize = 9f;
        }

        Direct3D11GraphicsDevice graphicsDevice;

        /// <summary>
        /// Holds one Vector4; bound at pixel slot 0 and rewritten with size and blur data before
        /// the blur draws.
        /// </summary>
        DynamicConstantBuffer constantBuffer;
        DepthOfFieldShaders dofShaders;
        LinearDepthCOCShaders linDepthCocShaders;

        /// <summary>
        /// Signature of effect
        /// </summary>
        private ScenePostProcessorUnitDescriptor descriptor;

        /// <summary>
        /// Signature of effect
        /// </summary>
        public ScenePostProcessorUnitDescriptor Descriptor { get { return (descriptor); } }
        public Properties EffectProperties { get; private set; }

        public string Name => "Depth Of Field";

        public DepthOfFieldUnit(Direct3D11GraphicsDevice graphicsDevice)
        {
            if (graphicsDevice == null)
            {
                throw new ArgumentNullException(nameof(graphicsDevice));
            }

            this.graphicsDevice = graphicsDevice;

            constantBuffer = this.graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer<Vector4>();
            // Shader collections come from the device factory and are given back with Release in
            // Dispose rather than disposed directly.
            linDepthCocShaders = this.graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<LinearDepthCOCShaders>(
                 () => new LinearDepthCOCShaders(this.graphicsDevice));

            dofShaders = this.graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<DepthOfFieldShaders>(
                () => new DepthOfFieldShaders(this.graphicsDevice));

            descriptor = new ScenePostProcessorUnitDescriptor();
            EffectProperties = new Properties();
            descriptor.Kind = ScenePostProcessorKind.DepthOfField;
        }


        /// <summary>
        /// generates depth of field
        /// </summary>
        /// <param name="processorContext"></param>
        /// <param name="input"></param>
        /// <param name="outputFrameBuffer"></param>
        public unsafe void Apply(IScenePostProcessorContext processorContext, Texture2dReadView input, FrameBufferView outputFrameBuffer)
        {
            var graphicsContext = processorContext.GraphicsContext;

            // attach empty layout
            graphicsContext.AttachNullLayout(PrimitiveTopology.TriangleList);

            graphicsContext.ResourceBindings.AttachConstantBuffer(constantBuffer, 0, ResourceBindingStageFlags.Pixel);

            #region Calculate linear depth
            /*
             * calculate linear dept and circle of confusion
             */

            var renderTarget = graphicsDevice.ResourceCache.LockRenderTarget(new RenderTargetDesc()
            {
                Format = Format.R32_Float,
                MipChain = false,
                Size = input.Size
            });

            // Second target the same size as the input; pushed together with the first as one
            // frame buffer, so a single draw fills both linear depth and circle of confusion.
            var targetCoc = graphicsDevice.ResourceCache.LockRenderTarget(new RenderTargetDesc()
            {
                Format = Format.R32_Float,
                MipChain = false,
                Size = input.Size
            });

            // Slot 0 uses point sampling so per-texel values such as depth are read without
            // filtering; slot 1 adds a linear sampler for the blur.
            graphicsContext.ResourceBindings.AttachSampler(graphicsDevice.RenderStates.Sampler.GetState(SamplerStatePreset.PointClamp),
                0, ResourceBindingStageFlags.Pixel);

            // use linear depth for depth sampling in blur
            graphicsContext.ResourceBindings.AttachSampler(graphicsDevice.RenderStates.Sampler.GetState(SamplerStatePreset.LinearClamp),
                1, ResourceBindingStageFlags.Pixel);

            // apply effect as independant pass
            graphicsContext.PushFrameBuffer(FrameBufferView.FromRenderViews(renderTarget.Resource.RenderView, targetCoc.Resource.RenderView));

            // attach depth target
            graphicsContext.ResourceBindings.AttachTextureReadView(processorContext.DepthTexture, 0, ResourceBindingStageFlags.Pixel);

            // Selects the linear-depth/CoC variant that matches the two-target frame buffer pushed
            // above.
            graphicsContext.SetPipelineState(linDepthCocShaders.GetPipelineState(LinearDepthCOCShaders.LinearDepthCOCMode.DepthCocSOA));

            // Three vertices with a null layout; the shader builds the full-screen coverage itself,
            // so no vertex buffer is bound.
            graphicsContext.DrawPoints(3, 0);

            // clear view
            graphicsContext.PopFrameBuffer();

            // store resource as depth of field
            processorContext.RegisterSharedResource(ScenePostProcessorSharedResourceKind.LinearDepth, renderTarget);
            // Both targets are registered with the context under their kinds instead of being
            // unlocked in this method.
            processorContext.RegisterSharedResource(ScenePostProcessorSharedResourceKind.CircleOfConfusion, targetCoc);

            #endregion

            Texture2dReadView inputReadView = input;

            // setup pipeline state for blur
            graphicsContext.SetPipelineState(dofShaders.GetPipelineState());

            // Example: a 1280x720 input with blurSize 9 uploads (1280, 720, 9, 1).
            Vector4 targetSizeBuf;

            targetSizeBuf.X = input.Size.Width;
            targetSizeBuf.Y = input.Size.Height;
            targetSizeBuf.Z = EffectProperties.blurSize;
            targetSizeBuf.W = 1f;

            graphicsContext.WriteConstantBuffer(constantBuffer, ref targetSizeBuf);
            // Linear depth and CoC take read slots 1 and 2, leaving slot 0 for the source image
            // that ApplyBlurPass rebinds on each pass.
            graphicsContext.ResourceBindings.AttachTextureReadView(renderTarget.Resource.ReadView, 1, ResourceBindingStageFlags.Pixel);
            graphicsContext.ResourceBindings.AttachTextureReadView(targetCoc.Resource.ReadView, 2, ResourceBindingStageFlags.Pixel);

            #region Blur

            // check if the blur runs in two passes
            if (EffectProperties.UseTwoPass)
            {
                // get temporary render target
                var tempTarget = graphicsDevice.ResourceCache.LockRenderTarget(new RenderTargetDesc()
                {
                    Format = input.Format,
                    MipChain = false,
                    Size = input.Size
                });

                // apply xBlur pass
                ApplyBlurPass(graphicsContext, tempTarget.Resource.FrameBuffer, inputReadView);

                // apply yBlur
                ApplyBlurPass(graphicsContext, outputFrameBuffer, tempTarget.Resource.ReadView);

                // The temporary goes back to the cache only after the second pass has read it.
                tempTarget.Unlock();
            }
            else
            {
                ApplyBlurPass(graphicsContext, outputFrameBuffer, inputReadView);
            }

            #endregion

            // clear depth texture reference
            graphicsContext.ResourceBindings.DetachResourceReadView(0, ResourceBindingStageFlags.Pixel);
        }

        /// <summary>
        /// Draws one full-screen pass from readView into frameBuffer; relies on Apply having set
        /// the pipeline state, samplers, constant buffer and read slots 1 and 2 beforehand.
        /// </summary>
        private void ApplyBlurPass(Direct3D11GraphicsContext context, FrameBufferView frameBuffer, Texture2dReadView readView)
        {
            // apply effect as independant pass
            context.PushFrameBuffer(frameBuffer);

            // attach source image
            context.ResourceBindings.AttachTextureReadView(readView, 0, ResourceBindingStageFlags.Pixel);

            // Same three-vertex full-screen draw with no vertex buffer as the depth pass.
            context.DrawPoints(3, 0);

            // clear view
            context.PopFrameBuffer();
        }

        /// <summary>
        /// Frees only what the constructor created; targets locked during Apply are not held by the
        /// unit.
        /// </summary>
        public void Dispose()
        {
            constantBuffer.Dispose();
            graphicsDevice.ShaderCollectionFactory.Release(linDepthCocShaders);
            graphicsDevice.ShaderCollectionFactory.Release(dofShaders);
        }
    }
}
