/*
 * Draws bokeh sprites over a scene in two GPU passes. First, a full-screen draw reads the colour,
 * linear-depth and circle-of-confusion textures. It appends entries to a cached structured buffer
 * that is bound as an unordered-access target next to the output render target. The appended count
 * is then copied into an indirect-argument buffer. A second draw, a point list with additive
 * blending, issues that many points, with the append buffer bound to the vertex stage and
 * BokehTexture to the pixel stage. The count stays on the GPU between the two draws; the CPU never
 * reads it.
 */
using System;

using SharpDX;
using SharpDX.Mathematics.Interop;
using SharpDX.DXGI;
using SharpDX.Direct3D11;
using SeldaVik.Graphics.Direct3D11;

namespace SeldaVik.Graphics.Direct3D11.SceneRenderer
{
    public class BokehUnit : IScenePostProcessorUnit, IDisposable
    {
        /// <summary>
        /// Sequential layout so the fields reach the constant buffer in declared order. This one
        /// buffer is bound to every stage from vertex to pixel.
        /// </summary>
        [System.Runtime.InteropServices.StructLayout( System.Runtime.InteropServices.LayoutKind.Sequential )]
        private struct cbuffer
        {
            public Vector2 InvTextureSize;
            public float MinBlur;
            public float MinBright;
            public float MaxRadius;
            public float ColorFallOff;
            public float DepthCutOff;
        }

        public class Properties
        {
            public float MinBlur;
            public float MinBright;
            public float MaxRadius;
            public float ColorFallOff;
            public float DepthCutOff;
            /// <summary>
            /// Sprite texture bound at pixel slot 0 for the second draw; it has to be set before
            /// Apply runs.
            /// </summary>
            public Texture2dReadView BokehTexture;
        }

        private Direct3D11GraphicsDevice graphicsDevice;
        private DynamicConstantBuffer constantBuffer;
        private BokehShaders shaders;
        private RenderState renderState;
        /// <summary>
        /// Holds one DrawInstancedArgs record, and every Apply overwrites its first field on the
        /// GPU through CopyStructureCount.
        /// </summary>
        private WriteableRawBuffer argumentBuffer;
        private ScenePostProcessorUnitDescriptor descriptor;

        public ScenePostProcessorUnitDescriptor Descriptor { get { return this.descriptor; } }
        public Properties EffectProperties { get; private set; }
        public string Name { get { return "Bokeh"; } }

        public unsafe BokehUnit( Direct3D11GraphicsDevice graphicsDevice )
        {
            if( graphicsDevice == null )
                throw new ArgumentNullException( "graphicsDevice" );

            this.graphicsDevice = graphicsDevice;
            constantBuffer = this.graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer<cbuffer>();

            shaders = graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<BokehShaders>( () => new BokehShaders( this.graphicsDevice ),
                Core.Graphics.SchaderCollectionStorage.Default );

            descriptor = new ScenePostProcessorUnitDescriptor();
            EffectProperties = new Properties();

            descriptor.Kind = ScenePostProcessorKind.Bokeh;

            // Starts with InstanceCount 1 and VertexCount 0, so the indirect draw issues one
            // instance of however many points the first pass appended.
            var args = new Core.Graphics.DrawInstancedArgs()
            {
                InstanceCount = 1,
                StartInstanceLocation = 0,
                StartVertexLocation = 0,
                VertexCount = 0
            };

            // Wraps the stack-allocated args as the buffer's initial data. The stream is only
            // needed while the buffer is created.
            using( var stream = new DataStream( (IntPtr)(&args), sizeof( Core.Graphics.DrawInstancedArgs ), true, true ) )
            {
                argumentBuffer = this.graphicsDevice.ResourceFactory.CreateWriteableRawBuffer(
                    sizeof( Core.Graphics.DrawInstancedArgs ),
                    new RawBufferBinding( RawBufferReadFlags.IndirectArgument | RawBufferReadFlags.ShaderView,
                        RawBufferWriteMode.UnorderedView ),
                    stream );
            }

            // Cloned so that setting the blend, rasterizer and depth-stencil states leaves the
            // shared default state unchanged.
            renderState = this.graphicsDevice.RenderStates.Default.Clone();
            renderState.Blend = this.graphicsDevice.RenderStates.Blend.GetState( Core.Graphics.BlendStatePreset.Additive );
            renderState.Rasterizer = this.graphicsDevice.RenderStates.Rasterizer.GetState( Core.Graphics.RasterizerStatePreset.NoDepthClip );
            renderState.DepthStencil = this.graphicsDevice.RenderStates.DepthStencil.GetState( Core.Graphics.DepthStencilStatePreset.WriteOnly );
        }

        public void Apply( IScenePostProcessorContext processorContext, Texture2dReadView input, FrameBufferView outputFrameBuffer )
        {
            var context = processorContext.GraphicsContext;

            var settings = new cbuffer()
            {
                ColorFallOff = this.EffectProperties.ColorFallOff,
                DepthCutOff = this.EffectProperties.DepthCutOff,
                InvTextureSize = new Vector2( 1.0f / input.Size.Width, 1.0f / input.Size.Height ),
                MaxRadius = this.EffectProperties.MaxRadius,
                MinBlur = this.EffectProperties.MinBlur,
                MinBright = this.EffectProperties.MinBright,
            };

            // Capacity is one element per input pixel, e.g. 1920x1080 gives 2,073,600 elements.
            // The buffer comes from the device cache and is unlocked at the end of Apply.
            var appendBuffer = graphicsDevice.ResourceCache.LockWriteableStructuredBuffer( new WriteableStructuredBufferDesc()
            {
                ElementCount = input.Size.Width * input.Size.Height,
                ElementSize = sizeof( float ) * 7, // 2 + 2 + 1 + 1 + 1,
                WriteViewOption = StructuredBufferWriteViewOption.Append
            } );

            context.WriteConstantBuffer<cbuffer>( this.constantBuffer, ref settings );

            context.AttachNullLayout( SharpDX.Direct3D.PrimitiveTopology.TriangleList );
            // Bound to every graphics stage because the two draws read it from different stages.
            context.ResourceBindings.AttachConstantBuffer( this.constantBuffer, 0,
                ResourceBindingStageFlags.Vertex | ResourceBindingStageFlags.Hull | ResourceBindingStageFlags.Domain |
                ResourceBindingStageFlags.Geometry | ResourceBindingStageFlags.Pixel );

            context.ResourceBindings.AttachSampler( graphicsDevice.RenderStates.Sampler.GetState( Core.Graphics.SamplerStatePreset.LinearBlackBorder ), 0, ResourceBindingStageFlags.Pixel );
            context.ResourceBindings.AttachSampler( graphicsDevice.RenderStates.Sampler.GetState( Core.Graphics.SamplerStatePreset.LinearClamp ), 1, ResourceBindingStageFlags.Pixel );

            // Set through the raw device context so the output merger holds the render target and
            // the append view together. The view takes slot 1, after the single render target. Its
            // initial count of 0 resets the append counter, so each Apply starts from an empty
            // buffer.
            var uav = new UnorderedAccessView[] { appendBuffer.Resource.WriteView.View };
            var devCtx = (DeviceContext)context;
            devCtx.OutputMerger.SetTargets( outputFrameBuffer.RenderTargets[ 0 ], 1, uav, new int[] { 0 } );
            devCtx.Rasterizer.SetViewport( (RawViewportF)outputFrameBuffer.Viewport );

            context.ResourceBindings.AttachTextureReadView( input, 0, ResourceBindingStageFlags.Pixel );
            context.ResourceBindings.AttachTextureReadView( processorContext.GetSharedResource( ScenePostProcessorSharedResourceKind.LinearDepth ), 1, ResourceBindingStageFlags.Pixel );
            context.ResourceBindings.AttachTextureReadView( processorContext.GetSharedResource( ScenePostProcessorSharedResourceKind.CircleOfConfusion ), 2, ResourceBindingStageFlags.Pixel );

            context.SetPipelineState( shaders.GetPipelineState_AppendSprites() );
            context.DrawPoints( 3 );

            // Unbinds the append view before its count is copied and its read view is bound to the
            // vertex stage.
            context.ResourceBindings.ResetOutputMerger();

            // Writes the append count at offset 0 of the argument buffer. In the Direct3D 11
            // indirect-draw layout, that offset is the vertex count per instance.
            context.CopyStructureCount( appendBuffer.Resource.WriteView, argumentBuffer, 0 );

            // The second pass draws into the same output with a point list and additive blending,
            // so the sprites sum onto what the first pass wrote.
            context.PushFrameBuffer( outputFrameBuffer );
            context.AttachNullLayout( SharpDX.Direct3D.PrimitiveTopology.PointList );
            context.PushState( this.renderState );
            context.SetPipelineState( shaders.GetPipelineState_RenderSprites() );

            context.ResourceBindings.AttachBufferReadView( appendBuffer.Resource.ReadView, 0, ResourceBindingStageFlags.Vertex );
            context.ResourceBindings.AttachTextureReadView( this.EffectProperties.BokehTexture, 0, ResourceBindingStageFlags.Pixel );

            context.DrawInstancedIndirect( argumentBuffer, 0 );

            context.PopFrameBuffer();
            context.PopState();

            // Unbinds the read views so none of them refers to the append buffer once it returns
            // to the cache.
            context.ResourceBindings.DetachResourceReadView( 0, ResourceBindingStageFlags.Vertex );
            context.ResourceBindings.DetachResourceReadViews( 0, 3, ResourceBindingStageFlags.Pixel );

            appendBuffer.Unlock();
        }

        public void Dispose()
        {
            // SafeDispose takes the fields by reference. The shader collection is released back to
            // the factory rather than disposed.
            Core.Utilities.SafeDispose( ref constantBuffer );
            Core.Utilities.SafeDispose( ref argumentBuffer );
            graphicsDevice.ShaderCollectionFactory.Release( shaders );
        }
    }
}
