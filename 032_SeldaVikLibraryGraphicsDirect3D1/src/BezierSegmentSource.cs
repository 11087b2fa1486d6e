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
    /// Line segment source that draws bezier curves from a structured buffer of control data, one
    /// point patch per element, tessellated on the GPU.
    /// </summary>
    [ServiceImporter]
    public class BezierSegmentSource : IDisposable, ISegmentSource
    {
        private Direct3D11GraphicsDevice graphicsDevice;

        private BezierSegmentShaders shaders;

        private DynamicConstantBuffer cbFactor;

        private StructuredBufferReadView bufferView;
        private StructuredBufferReadView colorBufferView;
        private bool isCubic;
        private float tesselationFactor;

        /// <inheritdoc/>
        public LineSegmentSourceOptions Options
        {
            // Colour is reported only when a colour buffer is set, to match the shader variant
            // chosen in Attach.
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

        public BezierSegmentSource(Direct3D11GraphicsDevice graphicsDevice)
        {
            if (graphicsDevice == null)
            {
                throw new ArgumentNullException("graphicsDevice");
            }

            this.graphicsDevice = graphicsDevice;
            // The shader collection is released in Dispose; it is not disposed directly.
            this.shaders = this.graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<BezierSegmentShaders>(SchaderCollectionStorage.Saved);

            // Holds a Vector2: x is the tessellation factor and y is fixed at 1.
            this.cbFactor = graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer<Vector2>();
        }

        [Metadata("flt.library.graphics.direct3d11.layers.beziersegmentsource", "BezierSource", "Direct3D11", SubCategory = "LineSegment", Author = "daldetro", Help = "")]
        [Operator(false)]
        public ISegmentSource This(StructuredBufferReadView bufferView, StructuredBufferReadView colorBuffer, bool isCubic = false, float tesselationFactor = 16)
        {
            this.bufferView = bufferView;
            this.colorBufferView = colorBuffer;
            this.tesselationFactor = tesselationFactor;
            this.isCubic = isCubic;

            return this;
        }

        /// <inheritdoc/>
        public bool Enabled
        {
            // The source counts as enabled only when a control buffer is set; Attach and Draw
            // depend on it.
            get { return bufferView != null; }
        }

        /// <inheritdoc/>
        public void Attach(RenderLayerContext layerContext, ref LineSegmentRendererOptions options)
        {
            if (this.bufferView != null)
            {
                Direct3D11GraphicsContext graphicsContext = layerContext.GraphicsContext;

                // With the default factor 16 the shader receives (16, 1).
                var factorValue = new Vector2(tesselationFactor, 1);
                graphicsContext.WriteConstantBuffer(cbFactor, factorValue);

                // No vertex layout is used; each point is one control point patch that reads its
                // data from the buffers.
                graphicsContext.AttachNullLayout(PrimitiveTopology.PatchListWith1ControlPoints);
                graphicsContext.ResourceBindings.AttachConstantBuffer(this.cbFactor, (0), ResourceBindingStageFlags.Vertex);
                graphicsContext.ResourceBindings.AttachBufferReadView(this.bufferView, 0, ResourceBindingStageFlags.Pixel);
                if (colorBufferView != null)
                {
                    // Slot 1 is bound only when colour exists, and the shader variant is chosen
                    // with the same test so that it never samples an unbound slot.
                    graphicsContext.ResourceBindings.AttachBufferReadView(this.colorBufferView, 1, ResourceBindingStageFlags.Pixel);
                }

                var pipelineState = shaders.GetPipeline(options, new BezierSegmentShaders.ShaderSelectionOptions()
                {
                    EnableColor = colorBufferView != null,
                    IsCubic = this.isCubic,
                    IsTextured = options.GenerateTexCoord,
                });
                graphicsContext.SetPipelineState(pipelineState);
            }
        }

        /// <inheritdoc/>
        public void Draw(RenderLayerContext layerContext)
        {
            // Draws one patch per buffer element. Slots 0 and 1 are then cleared so the views are
            // released even if colour was never bound.
            layerContext.GraphicsContext.DrawPoints(bufferView.ElementCount);
            layerContext.GraphicsContext.ResourceBindings.DetachResourceReadViews(0, 2, ResourceBindingStageFlags.Pixel);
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
