/*
 * Renders Flex fluid particles as anisotropic ellipsoids within a render layer. Ellipsoids stores
 * the particle source and the options in fields and returns a draw command. Draw then picks a path
 * by render phase. In the GBuffer phase it draws the ellipsoids straight into the current target.
 * In other phases it draws them into a temporary depth buffer and an R32 float target, optionally
 * blurs that target into a second one, and finishes with a full-screen triangle that either writes
 * depth or shades through a blit or a pixel material. Pixel texture slot 0 carries each
 * intermediate result to the next pass, and the temporary targets are borrowed from the resource
 * cache and unlocked at the end.
 */
using System;
using SeldaVik.Core.Graphics;
using SeldaVik.Core.Graphics.RenderPipeline;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Graphics.Direct3D11.LayerRenderer;
using SeldaVik.Graphics.Direct3D11.Particles;
using SeldaVik.Graphics.Direct3D11.SceneRenderer;
using SeldaVik.Runtime.Attributes;
using SharpDX;
using SharpDX.Direct3D11;
using SharpDX.DXGI;
using Buffer = SharpDX.Direct3D11.Buffer;

namespace SeldaVik.Library.Graphics.Direct3D11
{
    [ServiceImporter]
    public class RenderFluids : IDisposable
    {
        readonly Direct3D11GraphicsDevice graphicsDevice;
        FlexFluidRenderingShaders shaders;
        BlitShaders blitShaders;
        DepthMapShaders depthMapShaders;
        /// <summary>
        /// Both render states come from the same Default2d preset; one is pushed for the point
        /// pass, the other for the full-screen passes.
        /// </summary>
        RenderState ellipsoidRenderState;
        RenderState fullTriRenderState;

        /// <summary>
        /// Holds one Vector3 packed as (blurRadiusWorld, blurScale, blurFalloff) for the blur pixel
        /// shader.
        /// </summary>
        DynamicConstantBuffer blurCBuffer;

        ParticleReader particleSystem;
        bool useSmoothedPosition;
        Matrix world;

        float blurRadiusWorld = 10f;
        float blurScale = 1.0f;
        float blurFalloff = 1.0f;
        bool enableBlur;
        IDirect3D11PixelMaterial pixelMaterial;

        public RenderFluids(Direct3D11GraphicsDevice graphicsDevice)
        {
            if (graphicsDevice == null)
            {
                throw new ArgumentNullException("graphicsDevice");
            }

            this.graphicsDevice = graphicsDevice;

            // Shader collections are created through the device factory; Dispose hands shaders
            // back to that factory.
            shaders = graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<FlexFluidRenderingShaders>
            (
                () =>
                {
                    return new FlexFluidRenderingShaders
                    (
                        this.graphicsDevice
                    );
                }
            );

            blitShaders = graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<BlitShaders>
            (
                () =>
                {
                    return new BlitShaders
                    (
                        this.graphicsDevice
                    );
                }
            );

            depthMapShaders = graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<DepthMapShaders>
            (
                () =>
                {
                    return new DepthMapShaders(this.graphicsDevice);
                }
            );

            ellipsoidRenderState = graphicsDevice.RenderStates.Combined.GetState(RenderStatePreset.Default2d);
            fullTriRenderState = graphicsDevice.RenderStates.Combined.GetState(RenderStatePreset.Default2d);

            blurCBuffer = graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer<Vector3>();
        }

        [Metadata("flt.library.graphics.direct3d11.layers.flex.renderfluids", 
            "RenderFluids", 
            "Direct3D11",
            SubCategory = "Flex",
            Author = "jdoe",
            Help = "")]
        [Operator(false)]
        public RenderLayerItem Ellipsoids(
            ParticleReader particleSystem,
            Matrix world,
            bool useSmoothedPosition = true,
            bool enableBlur = true,
            float blurRadiusWorld = 10f,
            float blurScale = 1f,
            float blurFalloff = 1f,
            IDirect3D11PixelMaterial pixelMaterial = null
            )
        {
            

            // These fields are read when the returned command runs, so the values from the latest
            // call apply to every draw.
            this.particleSystem = particleSystem;
            this.useSmoothedPosition = useSmoothedPosition;
            this.world = world;

            this.blurRadiusWorld = blurRadiusWorld;
            this.blurFalloff = blurFalloff;
            this.blurScale = blurScale;
            this.pixelMaterial = pixelMaterial;
            this.enableBlur = enableBlur;


            return RenderLayerItem.Command("Draw Ellipsoids", Draw);
        }

        void Draw(RenderLayerContext layerContext)
        {
            Direct3D11GraphicsContext graphicsContext = layerContext.GraphicsContext;

            

            // With no particle source, nothing is drawn.
            if (particleSystem != null)
            {
                // All three anisotropy attributes feed the ellipsoid vertex shader. If any is
                // missing, the method returns before any temporary resources are locked.
                if (!particleSystem.HasAttribute(ParticleAttribute.Flex_Aniso1))
                {
                    return;
                }

                if (!particleSystem.HasAttribute(ParticleAttribute.Flex_Aniso2))
                {
                    return;
                }

                if (!particleSystem.HasAttribute(ParticleAttribute.Flex_Aniso3))
                {
                    return;
                }

                // The GBuffer phase draws into the frame buffer already bound and skips the depth,
                // blur and final passes.
                if (layerContext.RenderPhase == RenderPhaseType.GBuffer)
                {
                    DrawEllipsoids(layerContext);
                    return;
                }
               

                // The temporaries match the frame buffer size so the full-screen passes sample
                // them one texel per pixel.
                var depthStencilFrame = graphicsDevice.ResourceCache.LockDepthStencil(new DepthBufferDesc()
                {
                    Format = DepthFormat.d32,
                    Size = layerContext.FrameBufferSize,
                });

                var depthWithReadFrame = graphicsDevice.ResourceCache.LockRenderTarget(new RenderTargetDesc()
                {
                     Size = layerContext.FrameBufferSize,
                     Format = Format.R32_Float,
                     IsComputeVisible = false,
                     MipChain = false,
                     MipChainSliceAccess = false,
                });

                var depthBlurFrame = graphicsDevice.ResourceCache.LockRenderTarget(new RenderTargetDesc()
                {
                    Size = layerContext.FrameBufferSize,
                    Format = Format.R32_Float,
                    IsComputeVisible = false,
                    MipChain = false,
                    MipChainSliceAccess = false,
                });

                // draw filtered depth
                graphicsContext.ClearDepth(depthStencilFrame.Resource.DepthView, 1f, 0);
                // Clearing to black starts every pixel that no ellipsoid covers at zero.
                graphicsContext.ClearRenderTarget(depthWithReadFrame.Resource.RenderView, Color4.Black);
                // The temporary depth buffer depth-tests the ellipsoids against each other without
                // touching the scene's own depth buffer.
                graphicsContext.PushFrameBuffer(FrameBufferView.FromDepthAndRenderViews(depthStencilFrame.Resource.DepthView, 
                    new Texture2dRenderView[] { depthWithReadFrame.Resource.RenderView }));

                DrawEllipsoids(layerContext);

                // The frame buffer is popped before the target is bound as a texture, because
                // Direct3D 11 does not allow a resource to be bound for output and input at the
                // same time.
                graphicsContext.PopFrameBuffer();
                // Slot 0 is read by both BlurDepth and the final pass.
                graphicsContext.ResourceBindings.AttachTextureReadView(depthWithReadFrame.Resource.ReadView, 0, ResourceBindingStageFlags.Pixel);

                // draw blur depth
                if (this.enableBlur)
                {
                    // The blurred result is rebound to slot 0 in place of the raw one, so the
                    // final pass reads blurred depth. With blur off, it reads the raw ellipsoid
                    // target.
                    graphicsContext.PushFrameBuffer(depthBlurFrame.Resource.FrameBuffer);
                    BlurDepth(graphicsContext);
                    graphicsContext.PopFrameBuffer();
                    graphicsContext.ResourceBindings.AttachTextureReadView(depthBlurFrame.Resource.ReadView, 0, ResourceBindingStageFlags.Pixel);
                }

                

                // draw final result

                if (layerContext.RenderPhase.IsDepthOnly())
                {
                    // Draws three vertices as one triangle with no input layout, covering the
                    // screen for the full-screen pass.
                    graphicsContext.AttachNullLayout(SharpDX.Direct3D.PrimitiveTopology.TriangleList);
                    // In depth-only phases, the pixel shader from depthMapShaders turns the slot 0
                    // texture into depth output.
                    graphicsContext.SetPipelineState(blitShaders.BlitTextureCustom(depthMapShaders.GetDepthPixelShader()));
                    graphicsContext.PushState(ellipsoidRenderState);
                    graphicsContext.DrawPoints(3, 0);
                    graphicsContext.ResourceBindings.DetachResourceReadView(0, ResourceBindingStageFlags.Pixel);
                    graphicsContext.PopState();
                }
                else
                {
                    // Without a material, the slot 0 texture is copied to the current target as it
                    // is.
                    if (pixelMaterial == null)
                    {
                        BlitBlurredDepth(layerContext.GraphicsContext);
                    }
                    else
                    {
                        var options = pixelMaterial.GetMaterialOptions(layerContext.RenderPhase);
                        // The material is asked for texture coordinates only, which are all a
                        // full-screen triangle can supply.
                        VertexSourceResult requestData = new VertexSourceResult()
                        {
                            TextureCoordinates = true,
                            WorldPosition = false,
                            MaterialId = false,
                            NormalVector = false,
                            ObjectId = false,
                            TangentSpace = false,
                            VertexColor = false,
                        };

                        var pshader = pixelMaterial.GetPixelShader(ref requestData, layerContext.RenderPhase);

                        // update material
                        pixelMaterial.Prepare(layerContext);

                        graphicsContext.AttachNullLayout(SharpDX.Direct3D.PrimitiveTopology.TriangleList);
                        graphicsContext.SetPipelineState(blitShaders.BlitTextureCustom(pshader));
                        graphicsContext.DrawPoints(3, 0);
                        graphicsContext.ResourceBindings.DetachResourceReadView(0, ResourceBindingStageFlags.Pixel);
                    }
                }

                // All three targets go back to the cache on every non-GBuffer path, including the
                // blur target when blur is off.
                depthStencilFrame.Unlock();
                depthWithReadFrame.Unlock();
                depthBlurFrame.Unlock();

            }
        }

        void DrawEllipsoids(RenderLayerContext layerContext)
        {
            Direct3D11GraphicsContext graphicsContext = layerContext.GraphicsContext;

            // set world matrix
            layerContext.SetWorldMatrix(graphicsContext, ref world);

            // attach 
            ParticleAttribute smoothedPos = ParticleAttribute.Position;

            // Smoothed positions are used only when requested and present; the pipeline variant
            // below is chosen to match this choice.
            if (useSmoothedPosition && particleSystem.HasAttribute(ParticleAttribute.Flex_Smooth_Position))
            {
                smoothedPos = ParticleAttribute.Flex_Smooth_Position;
            }

            // Vertex slots 0 to 3 carry position and the three anisotropy axes, which the
            // ellipsoid shader reads by particle index.
            graphicsContext.ResourceBindings.AttachBufferReadView(particleSystem.GetReadView(smoothedPos), 0, ResourceBindingStageFlags.Vertex);
            graphicsContext.ResourceBindings.AttachBufferReadView(particleSystem.GetReadView(ParticleAttribute.Flex_Aniso1), 1, ResourceBindingStageFlags.Vertex);
            graphicsContext.ResourceBindings.AttachBufferReadView(particleSystem.GetReadView(ParticleAttribute.Flex_Aniso2), 2, ResourceBindingStageFlags.Vertex);
            graphicsContext.ResourceBindings.AttachBufferReadView(particleSystem.GetReadView(ParticleAttribute.Flex_Aniso3), 3, ResourceBindingStageFlags.Vertex);

            graphicsContext.SetPipelineState(shaders.EllipsoidsPipelineState(smoothedPos == ParticleAttribute.Flex_Smooth_Position));

            // A point list with no input layout draws one point per particle.
            graphicsContext.AttachNullLayout(SharpDX.Direct3D.PrimitiveTopology.PointList);
            graphicsContext.PushState(ellipsoidRenderState);
            particleSystem.DrawPoints(layerContext.GraphicsContext);

            graphicsContext.PopState();
            // All four vertex slots are unbound so the particle buffers are free to be bound for
            // writing later.
            graphicsContext.ResourceBindings.DetachResourceReadViews(0, 4, ResourceBindingStageFlags.Vertex);
        }


        /// <summary>
        /// Reads the ellipsoid target from pixel slot 0 and writes the filtered result into
        /// whichever frame buffer the caller has pushed.
        /// </summary>
        void BlurDepth(Direct3D11GraphicsContext graphicsContext)
        {
            graphicsContext.AttachNullLayout(SharpDX.Direct3D.PrimitiveTopology.TriangleList);
            graphicsContext.PushState(fullTriRenderState);
            graphicsContext.SetPipelineState(shaders.DepthBlurPipelineState());
            // With the defaults, the shader receives (10, 1, 1).
            graphicsContext.WriteConstantBuffer<Vector3>(blurCBuffer, new Vector3(blurRadiusWorld, blurScale, blurFalloff));
            graphicsContext.ResourceBindings.AttachConstantBuffer(blurCBuffer, 0, ResourceBindingStageFlags.Pixel);
            graphicsContext.DrawPoints(3, 0);
            graphicsContext.PopState();
            // Slot 0 is unbound so the ellipsoid target is no longer bound as input once this pass
            // has run.
            graphicsContext.ResourceBindings.DetachResourceReadView(0, ResourceBindingStageFlags.Pixel);
        }

        /// <summary>
        /// Copies whatever texture sits on pixel slot 0 (blurred when blur is enabled, raw
        /// otherwise) into the current frame buffer.
        /// </summary>
        void BlitBlurredDepth(Direct3D11GraphicsContext graphicsContext)
        {
            graphicsContext.AttachNullLayout(SharpDX.Direct3D.PrimitiveTopology.TriangleList);
            graphicsContext.PushState(fullTriRenderState);
            graphicsContext.SetPipelineState(blitShaders.BlitTexture());
            graphicsContext.DrawPoints(3, 0);
            graphicsContext.PopState();
            graphicsContext.ResourceBindings.DetachResourceReadView(0, ResourceBindingStageFlags.Pixel);
        }

        /// <summary>
        /// Shaders go back to the factory that created them, and the constant buffer is disposed
        /// directly.
        /// </summary>
        public void Dispose()
        {
            this.graphicsDevice.ShaderCollectionFactory.Release(this.shaders);
            this.blurCBuffer.Dispose();
        }
    }
}
