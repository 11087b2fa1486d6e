/*
 * Adds bloom to a scene post-process chain. Apply first writes the bright parts of the input into
 * a cached render target that has a full mip chain, and can also add the emissive texture there.
 * It then blurs through the mips and composites the result with the input into the output frame
 * buffer. Simple and GaussianSeparable build the mips with one BuildMipChain call and one
 * composite draw. Tent downsamples level by level, upsamples back with additive blending, then
 * composites. Settings go into one constant buffer at pixel slot 0; Tent rewrites it for each mip
 * pass so each pass gets its source level's size.
 */
using System;
using System.Linq;

using SharpDX;
using SharpDX.Mathematics.Interop;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Graphics.Direct3D11.SceneRenderer;
using SeldaVik.Graphics;

namespace SeldaVik.Graphics.Direct3D11.SceneRenderer
{
    public class BloomUnit : IScenePostProcessorUnit
    {
        /// <summary>
        /// Picks the blur path in Apply. Every value other than Tent goes through the single
        /// mip-chain build, and only Simple skips per-mip slice views on the cached target.
        /// </summary>
        public enum BloomMode { Simple, GaussianSeparable, Tent }
        /// <summary>
        /// Binary and Over choose between two bright-pass shader variants. None skips the bright
        /// pass, so the cached target stays black except for any emissive added after it.
        /// </summary>
        public enum BrightPassMode { Binary, Over, None }

        /// <summary>
        /// Read again on each Apply, so a change takes effect on the next call with no other setup.
        /// </summary>
        public class Properties
        {
            public int LevelCount;
            public float LerpValue;
            public float Strength;
            public float MinimumBrightness;
            public float BlurWidth;
            public BloomMode BlurMode;
            public BrightPassMode BrightPassMode;
            public bool AddEmissive;
        }

        /// <summary>
        /// Sequential layout keeps the bytes written to the constant buffer in the declared field
        /// order.
        /// </summary>
        [System.Runtime.InteropServices.StructLayout( System.Runtime.InteropServices.LayoutKind.Sequential )]
        private struct Settings
        {
            public Vector2 InvTargetSize;
            public float LerpValue;
            public float Strength;
            public float MinimumBrightness;
            public float BlurWidth;
            /// <summary>
            /// Clamped in Apply to the mip count of the cached target.
            /// </summary>
            public int MipLevels;
        }

        private Direct3D11GraphicsDevice graphicsDevice;
        private DynamicConstantBuffer constantBuffer;
        private StencilTestStates stencilStates;
        private BloomShaders shaders;
        private BlitShaders blitShaders;
        private ScenePostProcessorUnitDescriptor descriptor;
        /// <summary>
        /// The AddAll combined state, pushed around the Tent upsample passes so each pass adds onto
        /// the level it writes.
        /// </summary>
        private RenderState additive;

        public ScenePostProcessorUnitDescriptor Descriptor { get { return this.descriptor; } }
        public Properties EffectProperties { get; private set; }
        public string Name { get { return "Bloom"; } }

        public BloomUnit( Direct3D11GraphicsDevice graphicsDevice )
        {
            if( graphicsDevice == null )
                throw new ArgumentNullException( "graphicsDevice" );

            this.graphicsDevice = graphicsDevice;
            // Sized for Settings. Apply and both Tent loops all write into this one buffer.
            constantBuffer = this.graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer<Settings>();

            shaders = graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<BloomShaders>( () => new BloomShaders( graphicsDevice ),
                Core.Graphics.SchaderCollectionStorage.Default );

            blitShaders = graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<BlitShaders>( () => new BlitShaders( this.graphicsDevice ),
                Core.Graphics.SchaderCollectionStorage.Default );

            descriptor = new ScenePostProcessorUnitDescriptor();
            EffectProperties = new Properties();

            descriptor.Kind = ScenePostProcessorKind.Bloom;

            additive = this.graphicsDevice.RenderStates.Combined.GetState( Core.Graphics.RenderStatePreset.AddAll );

            stencilStates = new StencilTestStates( graphicsDevice );
        }

        public void Apply( IScenePostProcessorContext processorContext, Texture2dReadView input, FrameBufferView outputFrameBuffer )
        {
            var context = processorContext.GraphicsContext;

            context.AttachNullLayout( SharpDX.Direct3D.PrimitiveTopology.TriangleList );

            context.ResourceBindings.AttachConstantBuffer( this.constantBuffer, 0, ResourceBindingStageFlags.Pixel );
            context.ResourceBindings.AttachSampler( graphicsDevice.RenderStates.Sampler.GetState( Core.Graphics.SamplerStatePreset.LinearClamp ), 0, ResourceBindingStageFlags.Pixel );

            // Locked from the device resource cache with the input's size and format plus a full
            // mip chain. It must stay locked until every draw that reads it is done, which is why
            // it is unlocked as the last step of Apply. Per-mip slice views are requested for
            // every mode but Simple, and the Tent path uses them.
            var mipTexture = graphicsDevice.ResourceCache.LockRenderTarget( new Graphics.Direct3D11.RenderTargetDesc()
            {
                Format = input.Format,
                MipChain = true,
                Size = input.Size,
                IsComputeVisible = false,
                MipChainSliceAccess = this.EffectProperties.BlurMode != BloomMode.Simple
            } );

            // MipLevels example: LevelCount 5 with a 1024x1024 input, whose full chain has 11
            // levels, gives 5. A LevelCount above 11 is cut to 11.
            var settings = new Settings()
            {
                BlurWidth = this.EffectProperties.BlurWidth,
                InvTargetSize = new Vector2( 1.0f / input.Size.Width, 1.0f / input.Size.Height ),
                LerpValue = this.EffectProperties.LerpValue,
                MinimumBrightness = this.EffectProperties.MinimumBrightness,
                MipLevels = Math.Min( this.EffectProperties.LevelCount, mipTexture.Resource.RenderView.ParentTexture.Description.MipLevels ),
                Strength = this.EffectProperties.Strength,
            };
            context.WriteConstantBuffer<Settings>( this.constantBuffer, ref settings );

            // Clearing to black means pixels the bright pass does not write add nothing to the
            // bloom.
            context.ClearRenderTarget( mipTexture.Resource.RenderView, Color4.Black );
            // The read-only depth view is attached next to the target's render view, so the
            // stencil state pushed below has a depth-stencil buffer to work with.
            context.PushFrameBuffer( FrameBufferView.FromDepthAndRenderViews(
                processorContext.ReadOnlyDepthTextureView,
                mipTexture.Resource.RenderView ) );

            if( EffectProperties.BrightPassMode != BrightPassMode.None )
            {
                // The luminance-map variants are used only when another unit has registered an HDR
                // luminance map for this frame. Otherwise the plain variants run.
                if( processorContext.IsSharedResourceAvailable( ScenePostProcessorSharedResourceKind.HdrLuminanceMap ) )
                {
                    var luminanceView = processorContext.GetSharedResource( ScenePostProcessorSharedResourceKind.HdrLuminanceMap );
                    context.ResourceBindings.AttachTextureReadView( luminanceView, 3, ResourceBindingStageFlags.Pixel );

                    if( this.EffectProperties.BrightPassMode == BrightPassMode.Binary )
                    {
                        context.SetPipelineState( shaders.GetPipelineState_BrightPass_Map_Stencil() );
                    }
                    else//over
                    {
                        context.SetPipelineState( shaders.GetPipelineState_BrightPass_Map_Stencil_Over() );
                    }
                }
                else
                {
                    if( this.EffectProperties.BrightPassMode == BrightPassMode.Binary )
                    {
                        context.SetPipelineState( shaders.GetPipelineState_BrightPass_Stencil() );
                    }
                    else//over
                    {
                        context.SetPipelineState( shaders.GetPipelineState_BrightPass_Stencil_Over() );
                    }
                }

                // The bright pass reads the input colour at slot 0, the stencil texture at slot 2
                // and the luminance map, if any, at slot 3.
                context.ResourceBindings.AttachTextureReadView( input, 0, ResourceBindingStageFlags.Pixel );
                context.ResourceBindings.AttachTextureReadView( processorContext.StencilTexture, 2, ResourceBindingStageFlags.Pixel );
            }

            // The stencil state is pushed only for the bright-pass draw and popped before the
            // emissive blit, so the blit runs under its own state.
            context.PushState( stencilStates.GlowPassEnabled );

            // With BrightPassMode None no pipeline state is set here, so nothing is drawn.
            if( EffectProperties.BrightPassMode != BrightPassMode.None )
                context.DrawPoints( 3 );

            context.PopState();

            // Slots 2 and 3 are unbound so the stencil and luminance views do not stay attached
            // for the passes that follow.
            context.ResourceBindings.DetachResourceReadView( 2, ResourceBindingStageFlags.Pixel );
            context.ResourceBindings.DetachResourceReadView( 3, ResourceBindingStageFlags.Pixel );

            // With additive blending the emissive texture is summed onto the bright-pass result,
            // so emissive surfaces bloom even where the bright pass wrote nothing.
            if( this.EffectProperties.AddEmissive && processorContext.EmissiveTexture != null )
            {
                context.ResourceBindings.AttachTextureReadView( processorContext.EmissiveTexture, 0, ResourceBindingStageFlags.Pixel );
                context.PushState( this.graphicsDevice.RenderStates.Combined.GetState( Core.Graphics.RenderStatePreset.AddAll ) );
                context.SetPipelineState( blitShaders.BlitTexture() );
                context.DrawPoints( 3 );
                context.PopState();
            }

            // Pops the cached-target frame buffer so the passes below render into their own
            // targets.
            context.PopFrameBuffer();

            // The input stays bound at slot 0 for the Tent composite, which does not rebind it.
            context.ResourceBindings.AttachTextureReadView( input, 0, ResourceBindingStageFlags.Pixel );

            // GaussianSeparable takes the same mips and composite as Simple.
            if( this.EffectProperties.BlurMode != BloomMode.Tent )
            {
                // Builds the lower mips from the top level before the composite samples the whole
                // chain at slot 1.
                context.BuildMipChain( mipTexture.Resource.ReadView );

                context.PushFrameBuffer( outputFrameBuffer );

                context.ResourceBindings.AttachTextureReadView( input, 0, ResourceBindingStageFlags.Pixel );
                context.ResourceBindings.AttachTextureReadView( mipTexture.Resource.ReadView, 1, ResourceBindingStageFlags.Pixel );

                context.SetPipelineState( shaders.GetPipelineState_Composite() );
                context.DrawPoints( 3 );

                context.PopFrameBuffer();
            }
            else if( this.EffectProperties.BlurMode == BloomMode.Tent )
            {
                // Tent path with 4 levels: the down loop writes mips 1, 2 and 3, each from the
                // level above it. The up loop then adds mip 3 into 2, 2 into 1 and 1 into 0, and
                // the composite reads the chain. With a LevelCount of 0 or 1 both loops are
                // skipped and only the composite runs.
                var tentDownPass = shaders.GetPipelineState_Tent_Down();
                var tentUpPass = shaders.GetPipelineState_Tent_Up();
                var tentCompositPass = shaders.GetPipelineState_Tent_Composite();

                var mips = mipTexture.Resource.MipRenderSliceViews;
                var mipsReadView = mipTexture.Resource.MipReadSliceViews;
                int mipLevels = mipTexture.Resource.MipRenderSliceViews.Length;
                mipLevels = Math.Min( mipLevels, this.EffectProperties.LevelCount );

                context.SetPipelineState( tentDownPass );

                for( int i = 1; i < mipLevels; i++ )
                {
                    // InvTargetSize is the size of the source level, e.g. 1/512 when a 512-wide
                    // mip 1 is read to write mip 2.
                    settings.InvTargetSize = new Vector2( 1.0f / mipsReadView[ i - 1 ].Size.Width, 1.0f / mipsReadView[ i - 1 ].Size.Height );
                    context.WriteConstantBuffer<Settings>( this.constantBuffer, ref settings );

                    context.PushFrameBuffer( FrameBufferView.FromRenderViews( mips[ i ] ) );
                    context.ResourceBindings.AttachTextureReadView( mipsReadView[ i - 1 ], 1, ResourceBindingStageFlags.Pixel );

                    context.DrawPoints( 3 );
                    context.PopFrameBuffer();
                }

                // One pipeline state serves every upsample level; only the constant buffer and the
                // bound source change per pass.
                context.SetPipelineState( tentUpPass );
                context.PushState( additive );
                // Runs from the second-smallest level upward. Each level has therefore already
                // received its own sum by the time it is read for the level above it.
                for( int i = mipLevels - 2; i >= 0; i-- )
                {
                    settings.InvTargetSize = new Vector2( 1.0f / mipsReadView[ i + 1 ].Size.Width, 1.0f / mipsReadView[ i + 1 ].Size.Height );
                    context.WriteConstantBuffer<Settings>( this.constantBuffer, ref settings );

                    context.PushFrameBuffer( FrameBufferView.FromRenderViews( mips[ i ] ) );
                    context.ResourceBindings.AttachTextureReadView( mipsReadView[ i + 1 ], 1, ResourceBindingStageFlags.Pixel );

                    context.DrawPoints( 3 );

                    context.PopFrameBuffer();
                }
                context.PopState();

                // After the up loop the constant buffer holds the InvTargetSize of its last pass,
                // which is mip 1's size. With fewer than two levels it keeps the input size.
                context.SetPipelineState( tentCompositPass );
                context.PushFrameBuffer( outputFrameBuffer );
                context.ResourceBindings.AttachTextureReadView( mipTexture.Resource.ReadView, 1, ResourceBindingStageFlags.Pixel );

                context.DrawPoints( 3 );

                context.PopFrameBuffer();
            }

            // Slots 0 and 1 are unbound before the cached target is unlocked, so no read view of
            // it stays attached.
            context.ResourceBindings.DetachResourceReadView( 0, ResourceBindingStageFlags.Pixel );
            context.ResourceBindings.DetachResourceReadView( 1, ResourceBindingStageFlags.Pixel );

            mipTexture.Unlock();
        }

        /// <summary>
        /// Releases the constant buffer and both shader collections taken in the constructor.
        /// </summary>
        public void Dispose()
        {
            constantBuffer.Dispose();

            graphicsDevice.ShaderCollectionFactory.Release( shaders );
            graphicsDevice.ShaderCollectionFactory.Release( blitShaders );
        }
    }
}
