namespace SeldaVik.Library.Graphics.Direct3D11
{
    using SeldaVik.Core;
    using SeldaVik.Core.Graphics;
    using SeldaVik.Graphics.Direct3D11;
    using SeldaVik.Graphics.Direct3D11.LayerRenderer;
    using SeldaVik.Runtime.Attributes;
    using SharpDX;
    using SharpDX.Direct3D;
    using System;

    /// <summary>
    /// Line segment source that draws curves between paired from and to points, using a length
    /// buffer and a length texture, with one point patch per element.
    /// </summary>
    [ServiceImporter]
    public class CurveSegmentSource : IDisposable, ISegmentSource
    {
        private Direct3D11GraphicsDevice graphicsDevice;

        private CurveSegmentShaders shaders;

        private DynamicConstantBuffer cbFactor;

        private StructuredBufferReadView fromBufferView;
        private StructuredBufferReadView toBufferView;
        private StructuredBufferReadView lengthBufferView;
        private StructuredBufferReadView colorBufferView;
        private Texture1dReadView lengthTextureView;
        private int elementCount;
        private float tesselationFactor;

        /// <inheritdoc/>
        public LineSegmentSourceOptions Options
        {
            // Colour is reported only when a colour buffer is set, the same test used to choose
            // the shader variant.
            get
            {
                return new LineSegmentSourceOptions()
                {
                    EnableColor = this.colorBufferView != null,
                    AllowExtrusion = true,

                    OutputTopology = LineSegmentSourceOutputTopology.Lines
                };
            }
        }

        public CurveSegmentSource(Direct3D11GraphicsDevice graphicsDevice)
        {
            if (graphicsDevice == null)
            {
                throw new ArgumentNullException("graphicsDevice");
            }

            this.graphicsDevice = graphicsDevice;
            this.shaders = this.graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<CurveSegmentShaders>(SchaderCollectionStorage.Saved);

            // Holds a Vector2: x is the tessellation factor and y is fixed at 1.
            this.cbFactor = graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer<Vector2>();
        }

        [Metadata("flt.library.graphics.direct3d11.layers.curvesegmentsource", "CurveSource", "Direct3D11", SubCategory = "LineSegment", Author = "daldetro", Help = "")]
        [Operator(false)]
        public ISegmentSource This(StructuredBufferReadView fromBufferView, StructuredBufferReadView toBufferView, StructuredBufferReadView lengthBufferView, StructuredBufferReadView colorBufferView, Texture1dReadView lengthTextureView, int elementCount = 32, float tesselationFactor = 16)
        {
            this.fromBufferView = fromBufferView;
            this.toBufferView = toBufferView;
            this.lengthBufferView = lengthBufferView;
            this.colorBufferView = colorBufferView;
            this.lengthTextureView = lengthTextureView;
            this.tesselationFactor = tesselationFactor;
            // The draw count comes from this value, not from the buffers, so it must not exceed
            // their element counts.
            this.elementCount = elementCount;

            return this;
        }

        /// <inheritdoc/>
        public bool Enabled
        {
            // Only the from buffer decides whether the source is enabled; the other inputs are
            // bound without checks.
            get { return fromBufferView != null; }
        }

        /// <inheritdoc/>
        public void Attach(RenderLayerContext layerContext, ref LineSegmentRendererOptions options)
        {
            if (this.fromBufferView != null)
            {
                Direct3D11GraphicsContext graphicsContext = layerContext.GraphicsContext;

                var factorValue = new Vector2(tesselationFactor, 1);
                graphicsContext.WriteConstantBuffer(cbFactor, factorValue);

                // No vertex layout is used; each point becomes one control point patch.
                graphicsContext.AttachNullLayout(PrimitiveTopology.PatchListWith1ControlPoints);
                graphicsContext.ResourceBindings.AttachConstantBuffer(this.cbFactor, (0), ResourceBindingStageFlags.Vertex);
                graphicsContext.ResourceBindings.AttachBufferReadView(this.fromBufferView, (0), ResourceBindingStageFlags.Pixel);
                graphicsContext.ResourceBindings.AttachBufferReadView(this.toBufferView, (1), ResourceBindingStageFlags.Pixel);
                graphicsContext.ResourceBindings.AttachBufferReadView(this.lengthBufferView, (2), ResourceBindingStageFlags.Pixel);
                // Slot 3 is bound whether or not colour is present; the shader variant decides
                // whether it is read.
                graphicsContext.ResourceBindings.AttachBufferReadView(this.colorBufferView, (3), ResourceBindingStageFlags.Pixel);
                // The length texture sits in slot 4 and is sampled with the wrap linear sampler in
                // sampler slot 0.
                graphicsContext.ResourceBindings.AttachTextureReadView(this.lengthTextureView, (4), ResourceBindingStageFlags.Pixel);
                graphicsContext.ResourceBindings.AttachSampler(this.graphicsDevice.RenderStates.Sampler.GetState(SamplerStatePreset.WrapLinear), (0), ResourceBindingStageFlags.Pixel);

                var pipelineState = shaders.GetPipeline(options, new CurveSegmentShaders.ShaderSelectionOptions()
                {
                    EnableColor = colorBufferView != null,
                    IsTextured = options.GenerateTexCoord,
                });
                graphicsContext.SetPipelineState(pipelineState);
            }
        }

        /// <inheritdoc/>
        public void Draw(RenderLayerContext layerContext)
        {
            // Draws elementCount patches, default 32, then clears the five pixel read slots 0 to 4
            // that Attach used.
            layerContext.GraphicsContext.DrawPoints(elementCount);
            layerContext.GraphicsContext.ResourceBindings.DetachResourceReadViews(0, 5, ResourceBindingStageFlags.Pixel);
        }

        /// <inheritdoc/>
        public void Dispose()
        {
            // Releases the shader collection and the constant buffer that the constructor created.
            graphicsDevice.ShaderCollectionFactory.Release(this.shaders);
            Utilities.SafeDispose(ref this.cbFactor);
        }
    }
}
