/*
 * Wraps a structured buffer of Bezier control points, plus an optional per-element color buffer,
 * as a segment source drawn with hardware tessellation. This only stores the inputs, and Attach
 * must run before Draw. Attach uploads the tessellation factor to the hull stage, binds the
 * buffers to the vertex stage and picks a pipeline variant. Draw emits one single-point patch per
 * buffer element and then unbinds the vertex-stage read views.
 */
using SeldaVik.Core.Collections;
using SeldaVik.Core.Graphics;
using SeldaVik.Core.IO;
using SeldaVik.Core.Maths;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Graphics.Direct3D11.LayerRenderer;
using SeldaVik.Runtime.Attributes;
using SharpDX;
using SharpDX.Direct3D;
using SharpDX.Direct3D11;
using System;

namespace SeldaVik.Library.Graphics.Direct3D11
{
	[ServiceImporter()]
	public class BezierSegmentSource : IDisposable, ISegmentSource
	{
		private Direct3D11GraphicsDevice graphicsDevice;
		private BezierSegmentShaders shaders;
		/// <summary>
		/// Holds a Vector2 whose x is the tessellation factor and whose y is fixed at 1. It is
		/// rewritten on every Attach.
		/// </summary>
		private DynamicConstantBuffer cbFactor;
		private StructuredBufferReadView bufferView;
		private StructuredBufferReadView colorBufferView;
		private bool isCubic;
		private float tesselationFactor;

		public BezierSegmentSource(Direct3D11GraphicsDevice graphicsDevice)
		{
			if (graphicsDevice == null) throw new ArgumentNullException("graphicsDevice");
			this.graphicsDevice = graphicsDevice;
			this.shaders = BezierSegmentShaders.Create(this.graphicsDevice);
			this.cbFactor = graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer<Vector2>();
		}
		
		[Metadata("flt.library.graphics.direct3d11.layers.beziersegmentsource", "BezierSource", "Direct3D11", Author="daldetro", Help="", SubCategory="LineSegment")]
		[Operator(isStateful: false)]
		public ISegmentSource This(
			StructuredBufferReadView bufferView, 
			StructuredBufferReadView colorBuffer, 
			bool isCubic = false, 
			float tesselationFactor = 16.0f)
		{
			// Only the inputs are stored here. The same instance is returned, so the values from
			// the latest call are the ones Attach and Draw use.
			this.bufferView = bufferView;
			this.colorBufferView = colorBuffer;
			this.tesselationFactor = tesselationFactor;
			this.isCubic = isCubic;
			return this;
		}

		public bool Enabled {
			// The source reports itself enabled as soon as a position buffer has been supplied.
			// The color buffer is not required.
			get { return bufferView != null; }
		}

		public void Attach(RenderLayerContext layerContext, bool isTextured)
		{
			if (bufferView != null)
			{
				Direct3D11GraphicsContext context = layerContext.GraphicsContext;
				Vector2 factor = new Vector2(this.tesselationFactor, 1);
				context.WriteConstantBuffer(cbFactor, factor);
				// With no input layout, the vertex shader reads the buffer at slot 0 by index. The
				// one-control-point patch list turns each element into its own patch for the hull
				// stage.
				context.AttachNullLayout(PrimitiveTopology.PatchListWith1ControlPoints);
				context.ResourceBindings.AttachConstantBuffer(cbFactor, 0, ResourceBindingStageFlags.HullTessellation);
				context.ResourceBindings.AttachBufferReadView(bufferView, 0, ResourceBindingStageFlags.VertexShader);
				
				if (colorBufferView != null)
				{
					context.ResourceBindings.AttachBufferReadView(colorBufferView, 1, ResourceBindingStageFlags.VertexShader);
				}
				
				// The pipeline variant depends on three flags: whether a color buffer exists,
				// whether segments are cubic, and whether the layer is textured.
				PipelineState pipeline = shaders.GetPipeline(new BezierSegmentShaders.ShaderSelectionOptions()
				{
					EnableColor = colorBufferView != null,
					IsCubic = isCubic,
					IsTextured = isTextured,
				});

				context.SetPipelineState(pipeline);
			}
		}

		public void Draw(RenderLayerContext layerContext)
		{
			layerContext.GraphicsContext.DrawPoints(bufferView.ElementCount, 0);
			// Clears vertex-stage slots 0 and 1, the position and color views, so they stay bound
			// only for this draw.
			layerContext.GraphicsContext.ResourceBindings.DetachResourceReadViews(0, 2, ResourceBindingStageFlags.VertexShader);
		}
		
		public void Dispose()
		{
			// Releases the constant buffer created in the constructor.
			SeldaVik.Core.Utilities.SafeDispose(ref cbFactor);
		}
	}
}
