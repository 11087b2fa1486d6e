/*
 * Emits particles by rasterizing a mesh. It attaches the particle buffers to the output merger and
 * draws the geometry through a vertex and pixel pipeline instead of dispatching a compute shader.
 * Camera, transforms, colour, ID and velocity factors go straight into the constant-buffer copy
 * through write-only properties and stay there between calls. Emit adds the delta time, picks a
 * pipeline variant, sets additive blending, back-face culling and a depth test chosen from
 * ReadDepthMode, then draws and unbinds. The emitted count is read through the binder from the
 * position buffer's counter.
 */
using SeldaVik.Core.Graphics;
using SeldaVik.Graphics.Direct3D11.Algorithms;
using SharpDX;
using SharpDX.Direct3D11;
using SeldaVik.Core.Graphics.Geometry;
using Utilities = SeldaVik.Core.Utilities;
namespace SeldaVik.Graphics.Direct3D11.Particles {
    public class GeometryPixelEmitter : IParticleEmitter, System.IDisposable {

        public string Name { get { return "Geometry Pixel"; } }

        public bool Enabled = true;

        /// <summary>
        /// These modes take effect only when DepthTexture is set; without it, depth is always
        /// LessEqualReadWrite.
        /// </summary>
        public enum DepthMode {
            Ignore,
            Closer,
            Equal
        }

        Direct3D11GraphicsDevice graphicsDevice;

        /// <summary>
        /// Each setter transposes straight into the constant-buffer copy, so the value stays until
        /// it is set again and nothing can be read back.
        /// </summary>
        public Matrix ViewProjectionMatrix { set { bufferData.ViewProjection = Matrix.Transpose(value); } }
        public Matrix Transform { set { bufferData.Transform = Matrix.Transpose(value); } }
        public Matrix PreviousTransform { set { bufferData.PreviousWorldTransform = Matrix.Transpose(value); } }
        public Color4 BaseColor { set { bufferData.BaseColor = value; } }
        public int EmitterID { set { bufferData.EmitterID  = value; } }
        public Vector3 VelocityNormalFactor { set { bufferData.VelocityNormalFactor = value; } }
        public Vector3 VelocityTransformFactor { set { bufferData.VelocityTransformFactor = value; } }

        /// <summary>
        /// With the default Closer mode, the depth test compares less-or-equal without writing
        /// depth.
        /// </summary>
        public DepthMode ReadDepthMode = DepthMode.Closer;

        public Geometry Geometry;
        public Texture2dReadView InputTexture;
        /// <summary>
        /// Used only when DepthTexture is null, to push a frame buffer that carries just this
        /// viewport.
        /// </summary>
        public ViewportF Viewport;
        /// <summary>
        /// When set, this texture is the depth target of the pushed frame buffer and is also handed
        /// to the binder.
        /// </summary>
        public Texture2dDepthView DepthTexture;


        GeometryPixelEmitterShaders shaders;
        private data bufferData;
        private DynamicConstantBuffer cbuffer;
        /// <summary>
        /// Blend and rasterizer states are fixed in the constructor; Emit only replaces the
        /// depth-stencil entry.
        /// </summary>
        private RenderState renderState;


        public GeometryPixelEmitter(Direct3D11GraphicsDevice graphicsDevice)
        {
            this.graphicsDevice = graphicsDevice;

            this.shaders = this.graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<GeometryPixelEmitterShaders>();

            this.cbuffer = graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer<data>();

           

            renderState = new RenderState();
            // Additive blending with back-face culling is set once here and is pushed along with
            // the depth state on each Emit.
            renderState.Blend = this.graphicsDevice.RenderStates.Blend.GetState( SeldaVik.Core.Graphics.BlendStatePreset.Additive );
            renderState.Rasterizer = this.graphicsDevice.RenderStates.Rasterizer.GetState( SeldaVik.Core.Graphics.RasterizerStatePreset.BackCull );
        }

        public void Dispose()
        {
            this.graphicsDevice.ShaderCollectionFactory.Release( shaders );
            Utilities.SafeDispose(ref this.cbuffer);
        }

        /// <summary>
        /// Mirrors the constant buffer read by the vertex and pixel stages, so order must match it.
        /// Each Vector3 is followed by a 4-byte field so the pair fills one 16-byte register.
        /// </summary>
        private struct data
        {
            public Matrix ViewProjection;
            public Matrix PreviousWorldTransform;
            public Matrix Transform;
            public Color4 BaseColor;
            public Vector3 VelocityNormalFactor;
            public int EmitterID;
            public Vector3 VelocityTransformFactor;
            public float deltaTime;
        }


        public ParticleEmitterResult Emit(Direct3D11GraphicsContext graphicsContext, ParticleEmitterContext emitterContext)
        {
            if (this.Geometry == null || Enabled == false)
                return ParticleEmitterResult.DidNotRun();

            RawBufferReadView positionView;
            // Only the presence flags are used here; the geometry's own streams are bound later by
            // TryAttachGeometry.
            var hasPositionView = Geometry.TryGetReadView("POSITION", out positionView);
            var hasNormalView = Geometry.TryGetReadView("NORMAL", out positionView);
            var hasTexCoordView = Geometry.TryGetReadView("TEXCOORD", out positionView);

            var hasAttributeInitialPosition = emitterContext.ResourceBinder.HasAttribute(ParticleAttribute.InitialPosition);
            var hasAttributeColor = emitterContext.ResourceBinder.HasAttribute(ParticleAttribute.Color);
            var hasAttributeNormals = emitterContext.ResourceBinder.HasAttribute(ParticleAttribute.Normals);
            var hasAttributeEmitterID = emitterContext.ResourceBinder.HasAttribute(ParticleAttribute.EmitterID);

            // Emission goes ahead only if both positions and normals exist.
            if (hasPositionView == false || hasNormalView == false)
                return ParticleEmitterResult.DidNotRun();

            // Position and Velocity are always written; the others are added only when the binder
            // holds them.
            ParticleAttribute attributes = ParticleAttribute.Position | ParticleAttribute.Velocity;

            if (hasAttributeColor)
                attributes |= ParticleAttribute.Color;
            if (hasAttributeNormals)
                attributes |= ParticleAttribute.Normals;
            if (hasAttributeEmitterID)
                attributes |= ParticleAttribute.EmitterID;
            if (hasAttributeInitialPosition)
                attributes |= ParticleAttribute.InitialPosition;

            bool FetchTexture = false;

            if (hasAttributeColor)
                FetchTexture = hasTexCoordView && InputTexture != null;

            GeometryBindingContext geometryBindingContext;
            // Normals are passed as present because the check above guarantees them. The call also
            // returns the binding context used to attach the geometry.
            var pipelineState = shaders.GetEmitter(hasAttributeInitialPosition, hasAttributeColor, true, hasAttributeNormals, FetchTexture, hasAttributeEmitterID, out geometryBindingContext);
            graphicsContext.SetPipelineState(pipelineState);

            // Delta time is the one constant set per call; every other field keeps its last value
            // from the setters.
            bufferData.deltaTime = (float)emitterContext.DeltaTime;
            graphicsContext.WriteConstantBuffer(cbuffer, ref bufferData);
            // The same buffer is attached at slot 0 for both the vertex and pixel stages.
            graphicsContext.ResourceBindings.AttachConstantBuffer( cbuffer, 0, ResourceBindingStageFlags.Vertex);
            graphicsContext.ResourceBindings.AttachConstantBuffer( cbuffer, 0, ResourceBindingStageFlags.Pixel);
            
            // With a depth texture, Ignore keeps LessEqualReadWrite, Closer tests less-or-equal
            // read-only, and Equal passes only on matching depth, read-only.
            if (DepthTexture != null)
            {
                DepthStencilStatePreset depthState = DepthStencilStatePreset.LessEqualReadWrite;
                if (this.ReadDepthMode == DepthMode.Closer)
                    depthState = DepthStencilStatePreset.LessEqualReadOnly;
                if (this.ReadDepthMode == DepthMode.Equal)
                    depthState = DepthStencilStatePreset.EqualReadOnly;
                renderState.DepthStencil = this.graphicsDevice.RenderStates.DepthStencil.GetState(depthState);
            }
            else
                renderState.DepthStencil = this.graphicsDevice.RenderStates.DepthStencil.GetState(DepthStencilStatePreset.LessEqualReadWrite);

            // Pushed state must be popped at the end, so every path after this point reaches
            // PopState.
            graphicsContext.PushState(renderState);

            // The texture and sampler go to pixel slot 0 only when sampling was chosen, matching
            // the variant picked above.
            if (FetchTexture)
            {
                graphicsContext.ResourceBindings.AttachTextureReadView(InputTexture, 0, ResourceBindingStageFlags.Pixel);
                graphicsContext.ResourceBindings.AttachSampler(this.graphicsDevice.RenderStates.Sampler.GetState(SamplerStatePreset.AnisotropicWrap), 0, ResourceBindingStageFlags.Pixel);
            }

            // The raw SharpDX context is used below to clear the output-merger unordered access
            // views directly.
            var ctx = (SharpDX.Direct3D11.DeviceContext)graphicsContext;

            if (DepthTexture != null)
            {
                // The frame buffer carries the depth view, and the binder attaches the particle
                // outputs alongside the same depth texture.
                graphicsContext.PushFrameBuffer(FrameBufferView.FromDepthAndRenderViews(DepthTexture));
                emitterContext.ResourceBinder.AttachToOutputMerger(graphicsContext, attributes, 0, DepthTexture);
            }
            else
            {
                // Without depth, the frame buffer carries only the viewport and the binder gets a
                // null depth texture.
                graphicsContext.PushFrameBuffer(FrameBufferView.ViewportOnly(ref this.Viewport));
                emitterContext.ResourceBinder.AttachToOutputMerger(graphicsContext, attributes, 0, null);
            }

            // Binds the mesh's vertex and index data in the layout that the pipeline variant
            // reported.
            graphicsContext.TryAttachGeometry(this.Geometry, geometryBindingContext);
            
            this.Geometry.Draw(graphicsContext);

            // This is not safe to use with Resolved textures
            ctx.OutputMerger.SetUnorderedAccessView(0, null);
            ctx.OutputMerger.SetUnorderedAccessView(1, null);
            ctx.OutputMerger.SetUnorderedAccessView(2, null);
            ctx.OutputMerger.SetUnorderedAccessView(3, null);
            ctx.OutputMerger.SetUnorderedAccessView(4, null);
            // The frame buffer is popped only after the particle outputs in slots 0 to 4 have been
            // cleared.
            graphicsContext.PopFrameBuffer();


            // Pixel slot 0 is detached even when no texture was attached.
            graphicsContext.ResourceBindings.DetachResourceReadView(0, ResourceBindingStageFlags.Pixel);

            // Restores the state saved by PushState before this emitter's blend, rasterizer and
            // depth settings.
            graphicsContext.PopState();

            // The result comes from the binder's position-view counter rather than from a count
            // computed here.
            return emitterContext.ResourceBinder.GetPositionViewCounterEmitResult(attributes);
        }        
    }
}
