/*
 * Computes horizon-based ambient occlusion and composites it over the input image into the output
 * frame buffer. PrepareCbuffer fills one constant struct from the camera, the input size and
 * EffectProperties, and Apply uploads it once for every pass. Apply then converts the scene depth
 * to linear depth (with an MSAA-aware variant), optionally halves it, and runs two compute AO
 * passes (X, then Y on transposed size). Two compute blur passes follow, and a last pixel pass
 * does the composite. Every intermediate target is locked from the device resource cache within
 * Apply and unlocked at its end.
 */
using System;
using SeldaVik.Core.Graphics;
using SharpDX;
using SharpDX.DXGI;
using SharpDX.Direct3D11;
using SeldaVik.Core;
using SharpDX.Direct3D;

namespace SeldaVik.Graphics.Direct3D11.SceneRenderer
{
    /// <summary>
    /// Hbao: Horizon Based Ambient Occlusion
    /// </summary>
    public class HbaoUnit : IScenePostProcessorUnit, IDisposable
    {
        /// <summary>
        /// effect properties
        /// </summary>
        public class Properties
        {
            /// <summary>
            /// Only used when the context also supplies a normal texture; then the factor composite
            /// variant runs with normals bound at pixel slot 2.
            /// </summary>
            public bool UseAOFactor;

            /// <summary>
            /// radius settings
            /// higher gives more area and darkness
            /// but may cause unrealistic AO
            /// </summary>
            public float Radius = 10f;

            /// <summary>
            /// step size during AO calculation
            /// </summary>
            public HbaoShaders.StepSize StepSize = HbaoShaders.StepSize.Four;

            /// <summary>
            /// Angle bias
            /// </summary>
            public float AngleBias = 10f;

            /// <summary>
            /// Strength of HBAO effect
            /// </summary>
            public float Strength = 1.0f;

            /// <summary>
            /// Copied unchanged into PowExponent of the constant buffer.
            /// </summary>
            public float PowerExponent = 1.0f;

            /// <summary>
            /// indicates whether AO map must be rendered in full resolution
            /// </summary>
            public bool FullResolution = true;

            /// <summary>
            /// blur radius in pixels
            /// </summary>
            public HbaoShaders.KernelRadius BlurRadius = HbaoShaders.KernelRadius.Eight;

            /// <summary>
            /// sharpness of blur
            /// </summary>
            public float BlurSharpness = 1.0f;
        }

        // graphics device.
        Direct3D11GraphicsDevice graphicsDevice;

        /// <summary>
        /// Kept as a field, but PrepareCbuffer assigns every one of its fields on each Apply before
        /// it is uploaded.
        /// </summary>
        HBAOCBuffer data;

        // dynamic constant buffer
        DynamicConstantBuffer constantBuffer;

        // shader collection
        HbaoShaders shaders;

        // descriptor
        ScenePostProcessorUnitDescriptor descriptor;

        /// <summary>
        /// descriptor is a signature of this unit
        /// </summary>
        public ScenePostProcessorUnitDescriptor Descriptor { get { return (descriptor); } }

        // effect properties
        public Properties EffectProperties { get; private set; }

        public string Name => "Hbao";

        public HbaoUnit(Direct3D11GraphicsDevice graphicsDevice)
        {
            if (graphicsDevice == null)
            {
                throw new ArgumentNullException(nameof(graphicsDevice));
            }

            this.graphicsDevice = graphicsDevice;

            // Sized for HBAOCBuffer, the struct uploaded on each Apply.
            constantBuffer = this.graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer<HBAOCBuffer>();

            shaders = this.graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<HbaoShaders>(
                () => new HbaoShaders(this.graphicsDevice));

            descriptor = new ScenePostProcessorUnitDescriptor();

            EffectProperties = new Properties();

            descriptor.Kind = ScenePostProcessorKind.AmbientOcclusion;
        }

        /// <summary>
        /// Derives all per-frame constants from the camera planes and field of view, the input size
        /// and the effect properties; called once per Apply, before the upload.
        /// </summary>
        private void PrepareCbuffer(IScenePostProcessorContext processorContext, Size2 inputSize)
        {
            float zNear = processorContext.Camera.NearPlane;
            float zFar = processorContext.Camera.FarPlane;
            // sceneScale is the near plane, so both the AO radius and the blur depth threshold
            // scale with zNear: Radius 10 and zNear 0.1 give R = 1.
            float sceneScale = zNear;

            data.FullResolution = new Vector2(inputSize.Width, inputSize.Height);
            data.InvFullResolution = Vector2.One / data.FullResolution;

            if (this.EffectProperties.FullResolution)
            {
                data.AOResolution = new Vector2(inputSize.Width, inputSize.Height);
            }
            else
            {
                // Integer division: a 1921x1081 input gives a 960x540 AO resolution.
                data.AOResolution = new Vector2(inputSize.Width / 2, inputSize.Height / 2);
            }

            data.InvAOResolution = Vector2.One / data.AOResolution;
            // FieldOfView is multiplied by the same degree-to-radian factor as Deg2Rad. With 60
            // degrees, tan 30° ≈ 0.5774 and FocalLen.Y ≈ 1.732; at 1920x1080 full resolution,
            // FocalLen.X ≈ 1.732 × 0.5625 ≈ 0.974.
            data.FocalLen.X = 1.0f / (float)Math.Tan(0.0174533f * processorContext.Camera.FieldOfView * 0.5f) * (data.AOResolution.Y / data.AOResolution.X);
            data.FocalLen.Y = 1.0f / (float)Math.Tan(0.0174533f * processorContext.Camera.FieldOfView * 0.5);
            data.InvFocalLen = Vector2.One / data.FocalLen;
            // As A*uv + B, these two map uv in [0,1] to (2u−1, 1−2v) scaled by InvFocalLen, so v
            // comes out flipped.
            data.UVToViewA = data.InvFocalLen * new Vector2(2, -2);
            data.UVToViewB = data.InvFocalLen * new Vector2(-1, 1);

            // The lower bound keeps R2 above zero, so NegInvR2 stays finite.
            float R = Math.Max(this.EffectProperties.Radius, 1e-6f);

            float LOG2_E = 1.442695f;
            float SqrtLn2 = 0.83255464f;
            float Deg2Rad = 0.017453292f;

            data.R = R * sceneScale;
            data.R2 = data.R * data.R;
            data.NegInvR2 = -1.0f / data.R2;

            // per-pixel screen radius
            data.MaxRadiusPixels = 0.1f * (float)Math.Min(data.FullResolution.X, data.FullResolution.Y);

            // Degrees to radians: the default 10 gives about 0.1745 rad and a tangent of about
            // 0.1763.
            data.AngleBias = this.EffectProperties.AngleBias * Deg2Rad;
            data.TanAngleBias = (float)Math.Tan(data.AngleBias);
            data.PowExponent = EffectProperties.PowerExponent;
            data.Strength = EffectProperties.Strength;

            // Uses the integer value of the BlurRadius enum. If that value is 8, Blur = 4.5 and
            // BlurFalloff = 1.442695 / 40.5 ≈ 0.0356.
            float Blur = ((int)EffectProperties.BlurRadius + 1.0f) * 0.5f;
            // With zNear 0.1 and sharpness 1: 2 × 0.8326 × 0.1 ≈ 0.1665. A higher sharpness
            // narrows the threshold, and a sharpness of 0 makes it infinite under float division.
            data.BlurDepthThreshold = 2.0f * SqrtLn2 * (sceneScale / EffectProperties.BlurSharpness);
            data.BlurFalloff = LOG2_E / (2.0f * Blur * Blur);
            // Chosen so that 1 / (LinA·d + LinB) equals zNear at d = 0 and zFar at d = 1.
            data.LinA = (1.0f / zFar) - (1.0f / zNear);
            data.LinB = 1.0f / zNear;
        }

        /// <summary>
        /// Eight Vector2 followed by twelve floats, 112 bytes uploaded as raw bytes, so field order
        /// must match the shader's constant buffer.
        /// </summary>
        private struct HBAOCBuffer
        {
            public Vector2 FullResolution;
            public Vector2 InvFullResolution;

            public Vector2 AOResolution;
            public Vector2 InvAOResolution;

            public Vector2 FocalLen;
            public Vector2 InvFocalLen;
            public Vector2 UVToViewA;
            public Vector2 UVToViewB;

            public float R;
            public float R2;
            public float NegInvR2;
            public float MaxRadiusPixels;
            public float AngleBias;
            public float TanAngleBias;
            public float PowExponent;
            public float Strength;

            public float BlurDepthThreshold;
            public float BlurFalloff;
            public float LinA;
            public float LinB;
        };

        /// <summary>
        /// generates ssao
        /// </summary>
        /// <param name="processorContext"></param>
        /// <param name="input"></param>
        /// <param name="outputFrameBuffer"></param>
        public void Apply(IScenePostProcessorContext processorContext, Texture2dReadView input, FrameBufferView outputFrameBuffer)
        {
            var graphicsContext = processorContext.GraphicsContext;

            // Done before any pass because the depth, AO, blur and composite stages all read
            // buffer slot 0 in the pixel and compute stages.
            PrepareCbuffer(processorContext, input.Size);
            graphicsContext.WriteConstantBuffer(constantBuffer, ref data);


            // attach empty layout
            graphicsContext.AttachNullLayout(PrimitiveTopology.TriangleList);

            graphicsContext.ResourceBindings.AttachConstantBuffer(constantBuffer, 0, ResourceBindingStageFlags.Pixel | ResourceBindingStageFlags.Compute);

            #region Prepare depth buffer

            // allocate depth target
            var depthTarget = graphicsDevice.ResourceCache.LockRenderTarget(new RenderTargetDesc()
            {
                Format = Format.R32_Float,
                MipChain = false,
                Size = input.Size
            });

            /*
             * resolve multisample depth-stencil buffer
             */

            var sceneDepthLinear = depthTarget;

            graphicsContext.ResourceBindings.AttachSampler(graphicsDevice.RenderStates.Sampler.GetState(SamplerStatePreset.PointClamp),
                0, ResourceBindingStageFlags.Pixel);

            // First pass: converts the scene depth into linear depth in an R32_Float target at the
            // full input size.
            graphicsContext.PushFrameBuffer(depthTarget.Resource.FrameBuffer);

            // attach depth target
            graphicsContext.ResourceBindings.AttachTextureReadView(processorContext.DepthTexture, 0, ResourceBindingStageFlags.Pixel);

            // A multisampled depth texture (sample count above 1) needs the Msaa variant; a
            // single-sample texture uses the plain one.
            if (processorContext.DepthTexture.ParentTexture.Description.SampleDescription.Count > 1)
            {
                graphicsContext.SetPipelineState(shaders.GetLinearDepthPipelineStateMsaa());
            }
            else
            {
                graphicsContext.SetPipelineState(shaders.GetLinearDepthPipelineState());
            }

            graphicsContext.DrawPoints(3, 0);

            // clear view
            graphicsContext.PopFrameBuffer();

            // Slot 0 is cleared before the downsample rebinds it to the linear depth.
            graphicsContext.ResourceBindings.DetachResourceReadView(0, ResourceBindingStageFlags.Pixel);

            // downsample
            if (!EffectProperties.FullResolution)
            {
                // Half-resolution mode re-points depthTarget at a new half-size target filled from
                // the full-size linear depth still held in sceneDepthLinear. The later AO passes
                // read depthTarget, so they work at whichever size was chosen.
                depthTarget = this.graphicsDevice.ResourceCache.LockRenderTarget(new RenderTargetDesc()
                {
                    Format = Format.R32_Float,
                    MipChain = false,
                    Size = new Size2(input.Size.Width / 2, input.Size.Height / 2)
                });

                graphicsContext.PushFrameBuffer(depthTarget.Resource.FrameBuffer);

                // attach depth target
                graphicsContext.ResourceBindings.AttachTextureReadView(sceneDepthLinear.Resource.ReadView, 0, ResourceBindingStageFlags.Pixel);

                graphicsContext.SetPipelineState(shaders.GetDownsampleDepthPipelineState());

                graphicsContext.DrawPoints(3, 0);

                // clear view
                graphicsContext.PopFrameBuffer();

                graphicsContext.ResourceBindings.DetachResourceReadView(0, ResourceBindingStageFlags.Pixel);
            }

            #endregion


            #region calculate AO

            // allocate AO and blur temporaries
            var aoRaw0 = graphicsDevice.ResourceCache.LockRenderTarget(new RenderTargetDesc()
            {
                Format = Format.R16_Float,
                MipChain = false,
                Size = depthTarget.Resource.ReadView.Size,
                IsComputeVisible = true
            });

            // aoRaw0 has one channel and aoRaw1 two, both at the AO resolution taken from
            // depthTarget; aoBlur0 and aoBlur1 are always full input size, so the half-resolution
            // result gets scaled up during the X blur.
            var aoRaw1 = graphicsDevice.ResourceCache.LockRenderTarget(new RenderTargetDesc()
            {
                Format = Format.R16G16_Float,
                MipChain = false,
                Size = depthTarget.Resource.ReadView.Size,
                IsComputeVisible = true
            });

            var aoBlur0 = graphicsDevice.ResourceCache.LockRenderTarget(new RenderTargetDesc()
            {
                Format = Format.R16G16_Float,
                MipChain = false,
                Size = input.Size,
                IsComputeVisible = true
            });

            var aoBlur1 = graphicsDevice.ResourceCache.LockRenderTarget(new RenderTargetDesc()
            {
                Format = Format.R16_Float,
                MipChain = false,
                Size = input.Size,
                IsComputeVisible = true
            });


            // Passed as the (320, 1) block size to every compute dispatch below.
            int BlockWidth = 320;

            // Compute sampler slots: 0 point clamp, 1 linear clamp.
            graphicsContext.ResourceBindings.AttachSampler(graphicsDevice.RenderStates.Sampler.GetState(SamplerStatePreset.PointClamp),
                0,
                ResourceBindingStageFlags.Compute);

            graphicsContext.ResourceBindings.AttachSampler(graphicsDevice.RenderStates.Sampler.GetState(SamplerStatePreset.LinearClamp),
                1,
                ResourceBindingStageFlags.Compute);

            // run hbao X-pass first

            // 1) calculate Ambient Occlusion from depth target
            graphicsContext.SetComputeState(shaders.GetHBAOXCompute(EffectProperties.StepSize));
            // X pass: reads linear depth at compute slot 0 and writes aoRaw0.
            graphicsContext.ResourceBindings.AttachTextureReadView(depthTarget.Resource.ReadView, 0, ResourceBindingStageFlags.Compute);
            graphicsContext.ResourceBindings.AttachComputeTextureWriteView(aoRaw0.Resource.UnorderedView, 0);
            graphicsContext.DispatchXY(depthTarget.Resource.ReadView.Size, new Size2(BlockWidth, 1));

            // 2) run hbao Y-pass on transposed size
            // we prepare intermediate AO target
            graphicsContext.SetComputeState(shaders.GetHBAOYCompute(EffectProperties.StepSize));
            graphicsContext.ResourceBindings.AttachComputeTextureWriteView(aoRaw1.Resource.UnorderedView, 0);
            // The Y pass reads the X result at slot 1 while depth stays at slot 0, and writes
            // aoRaw1; a 960x540 AO size is dispatched as 540x960.
            graphicsContext.ResourceBindings.AttachTextureReadView(aoRaw0.Resource.ReadView, 1, ResourceBindingStageFlags.Compute);
            graphicsContext.DispatchXY(new Size2(depthTarget.Resource.ReadView.Size.Height, depthTarget.Resource.ReadView.Size.Width), new Size2(BlockWidth, 1));
            graphicsContext.ResourceBindings.DetachWriteViewCompute(1);

            // In half-resolution mode the upsample variant reads the half-size aoRaw1 and writes
            // the full-size aoBlur0.
            if (EffectProperties.FullResolution)
            {
                graphicsContext.SetComputeState(shaders.GetBlurXCompute(EffectProperties.BlurRadius));
            }
            else
            {
                graphicsContext.SetComputeState(shaders.GetBlurXCompute_Upsample(EffectProperties.BlurRadius));
            }

            // run blur passes

            graphicsContext.ResourceBindings.AttachComputeTextureWriteView(aoBlur0.Resource.UnorderedView, 0);
            // aoRaw1 replaces depth in compute slot 0 for the blur.
            graphicsContext.ResourceBindings.AttachTextureReadView(aoRaw1.Resource.ReadView, 0, ResourceBindingStageFlags.Compute);

            // Dispatched at the input size because both blur targets are full size.
            graphicsContext.DispatchXY(input.Size, new Size2(BlockWidth, 1));

            graphicsContext.SetComputeState(shaders.GetBlurYCompute(EffectProperties.BlurRadius));
            graphicsContext.ResourceBindings.AttachComputeTextureWriteView(aoBlur1.Resource.UnorderedView, 0);
            graphicsContext.ResourceBindings.AttachTextureReadView(aoBlur0.Resource.ReadView, 0, ResourceBindingStageFlags.Compute);
            // Y blur reads aoBlur0 and writes aoBlur1, again with width and height swapped.
            graphicsContext.DispatchXY(new Size2(input.Size.Height, input.Size.Width), new Size2(BlockWidth, 1));
            // A Direct3D 11 resource cannot be bound for unordered writes and as a shader read at
            // once, so the write view is detached before aoBlur1 is read in the composite.
            graphicsContext.ResourceBindings.DetachWriteViewCompute(0);
            #endregion

            #region Composite
            graphicsContext.PushFrameBuffer(outputFrameBuffer);

            // attach original image                 
            graphicsContext.ResourceBindings.AttachTextureReadView(input, 0, ResourceBindingStageFlags.Pixel);
            // The blurred AO goes to pixel slot 1, next to the original image in slot 0.
            graphicsContext.ResourceBindings.AttachTextureReadView(aoBlur1.Resource.ReadView, 1, ResourceBindingStageFlags.Pixel);

            // Without a normal texture the plain composite runs even when UseAOFactor is set, and
            // slot 2 is left unbound.
            if (EffectProperties.UseAOFactor && processorContext.NormalTexture != null)
            {
                graphicsContext.SetPipelineState(shaders.GetCompositeFactorPipelineState());
                graphicsContext.ResourceBindings.AttachTextureReadView(processorContext.NormalTexture, 2, ResourceBindingStageFlags.Pixel);
            }
            else
            {
                graphicsContext.SetPipelineState(shaders.GetCompositePipelineState());
            }

            graphicsContext.DrawPoints(3, 0);

            // clear view
            graphicsContext.PopFrameBuffer();
            #endregion

            // Clears read slots from 0 in both the pixel and compute stages, covering the inputs
            // bound by the passes above.
            graphicsContext.ResourceBindings.DetachResourceReadViews(0, 3, ResourceBindingStageFlags.Pixel | ResourceBindingStageFlags.Compute);

            /*
             * Return temporary targets to cache
             */
            sceneDepthLinear.Unlock();
            // In full-resolution mode depthTarget and sceneDepthLinear are the same target, so it
            // is unlocked only once.
            if (!EffectProperties.FullResolution)
            {
                depthTarget.Unlock();
            }
            // All four AO and blur temporaries go back to the cache, so none of them outlive
            // Apply.
            aoRaw0.Unlock();
            aoRaw1.Unlock();
            aoBlur0.Unlock();
            aoBlur1.Unlock();
        }

        /// <summary>
        /// Frees the constant buffer and hands the shader collection back to the factory that
        /// created it.
        /// </summary>
        public void Dispose()
        {
            constantBuffer.Dispose();

            graphicsDevice.ShaderCollectionFactory.Release(shaders);
        }
    }
}
