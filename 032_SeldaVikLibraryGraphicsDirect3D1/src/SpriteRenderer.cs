/*
 * Draws sprites from an ISpriteSource as a render layer. SolidColor stores its inputs in fields
 * and returns the private Draw method as a delegate, to be invoked later with a
 * RenderLayerContext. Draw pushes an optional render state and lets the source attach its geometry
 * and pipeline state. It then binds the optional pixel texture and constant buffers for radius,
 * color, alpha clip and slice count, lets the source draw, and pops the state. The constant
 * buffers are created once in the constructor and released in Dispose.
 */
using System;
using SeldaVik;
using SeldaVik.Runtime.Attributes;
using SeldaVik.Core.Collections;
using SeldaVik.Core.Attributes;
using SeldaVik.Core.Graphics;
using SeldaVik.Graphics.Direct3D11;
using SharpDX;
using Color = SharpDX.Color4;
using LayerRenderer = SeldaVik.Graphics.Direct3D11.LayerRenderer;

namespace SeldaVik.Library.Graphics.Direct3D11
{
	[ServiceImporter]
	public class SpriteRenderer : IDisposable
	{
		Direct3D11GraphicsDevice graphicsDevice;
		GeometryBindingContext bindingContext;

		SpriteShaders spriteShaders;

		DynamicConstantBuffer radiusBuffer;
		DynamicConstantBuffer colorBuffer;
		DynamicConstantBuffer clipValueBuffer;
		DynamicConstantBuffer sliceInfoBuffer;

		RenderState renderState;
		int spriteCount;
		ISpriteSource spriteSource;
		Texture2DReadView textureReadView;

		Matrix transform;
		Color color;
		float radius;

		bool enableAlphaClip;
		float alphaClipValue;

		public SpriteRenderer(Direct3D11GraphicsDevice graphicsDevice)
		{
			if (graphicsDevice == null)
				throw new ArgumentNullException("graphicsDevice");
			this.graphicsDevice = graphicsDevice;

			this.spriteShaders = SpriteShaders.Create(this.graphicsDevice);

			// Four small buffers are reused every draw; each is rewritten before it is attached,
			// so no value carries over between draws.
			this.radiusBuffer = this.graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer<float>();
			this.colorBuffer = this.graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer<Color>();
			this.clipValueBuffer = this.graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer<float>();
			this.sliceInfoBuffer = this.graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer<float>();
		}

		[Metadata("flt.library.graphics.direct3d11.layers.sprites", "DrawSprites", "Direct3D11", SubCategory = "RenderLayers", Author = "daldetro", Help = "")]
		[Operator(false)]
		public LayerRenderer.RenderLayerDelegate SolidColor(RenderState renderState,
			ISpriteSource spriteSource,
			int spriteCount,
			Matrix transform,
			Texture2DReadView texture,
			[Default(1.0f)]
			Color color,
			[Default(0.1f)]
			float radius,
			bool enableAlphaClip,
			[Default(1.0f)]
		    float alphaClipValue)
		{
			// Fields are overwritten on each call, so any delegate returned earlier draws with the
			// inputs of the latest SolidColor call.
			this.renderState = renderState;

			this.spriteCount = spriteCount;
			this.spriteSource = spriteSource;

			this.color = color;
			this.transform = transform;
			this.radius = radius;
			this.textureReadView = texture;

			this.enableAlphaClip = enableAlphaClip;
			this.alphaClipValue = alphaClipValue;

			return Draw;
		}

		private void Draw(LayerRenderer.RenderLayerContext layerContext)
		{
			// A null or disabled source draws nothing and binds nothing, not even the render
			// state.
			if (spriteSource != null && spriteSource.Enabled)
			{
				var graphicsContext = layerContext.GraphicsContext;
				if (renderState != null)
				{
					// This push is matched by the PopState after drawing, under the same null
					// check.
					graphicsContext.PushState(renderState);
				}

				// isTextured tells the source whether a pixel-stage texture follows. A read view
				// with ArraySize 4, for example, also sets isTextureArray.
				bool isTextured = (textureReadView != null);
				bool isTextureArray = false;
				if (isTextured)
				{
					isTextureArray = textureReadView.ArraySize > 1;
				}

				// The source attaches first, so the texture, sampler and constant buffers below
				// are bound after its pipeline state and vertex-stage bindings.
				spriteSource.Attach(layerContext, isTextured, isTextureArray, enableAlphaClip);

				if (textureReadView != null)
				{
					isTextureArray = textureReadView.ArraySize > 1;
					graphicsContext.ResourceBindings.AttachTextureReadView(textureReadView, 0, ResourceBindingStageFlags.PixelShader);
					graphicsContext.ResourceBindings.AttachSampler(graphicsDevice.RenderStates.Sampler.GetState(SamplerStatePreset.PointClamp), 0, ResourceBindingStageFlags.PixelShader);

					// A texture array uploads its slice count to pixel-shader slot 2, and the
					// alpha-clip value goes to slot 1 whenever alpha clip is on.
					if (isTextureArray)
					{
						// Upload the number of slices of the texture array
						var sliceInfo = textureReadView.ArraySize;
						graphicsContext.WriteConstantBuffer(this.sliceInfoBuffer, ref sliceInfo);
						graphicsContext.ResourceBindings.AttachConstantBuffer(sliceInfoBuffer, 2, ResourceBindingStageFlags.PixelShader);
					}
					// This check sits inside the texture branch, and GeometrySpriteSource likewise
					// picks alpha-clip states only when isTextured is true.
					if (enableAlphaClip)
					{
						// Alphaclip Value "Cbuffer1"
						graphicsContext.WriteConstantBuffer(this.clipValueBuffer, ref alphaClipValue);
						graphicsContext.ResourceBindings.AttachConstantBuffer(clipValueBuffer, 1, ResourceBindingStageFlags.PixelShader);
					}
				}

				// Sprite Transform "Cbuffer0" (0)
				layerContext.SetWorldMatrix(ref transform);

				// Sprite Info "Cbuffer0" (1) Radius and Color
				graphicsContext.WriteConstantBuffer(this.radiusBuffer, ref radius);
				// Slot 0 is used on two stages: the radius goes to the geometry stage and the
				// color to the pixel stage, each from its own buffer.
				graphicsContext.ResourceBindings.AttachConstantBuffer(radiusBuffer, 0, ResourceBindingStageFlags.GeometryShader);
				graphicsContext.WriteConstantBuffer(this.colorBuffer, ref color);
				graphicsContext.ResourceBindings.AttachConstantBuffer(colorBuffer, 0, ResourceBindingStageFlags.PixelShader);

				// The pop comes after the draw, so the pushed render state covers it.
				spriteSource.Draw(layerContext);

				if (renderState != null)
				{
					graphicsContext.PopState();
				}

			}
		}

		/// <summary>
		/// This releases the four constant buffers through SafeDispose. The shader set, the source
		/// and any texture passed to SolidColor are not disposed here.
		/// </summary>
		public void Dispose()
		{
			if (bindingContext != null)
			{
				bindingContext.Dispose();
				bindingContext = null;
			}
			SeldaVik.Core.Utilities.SafeDispose(ref radiusBuffer);
			SeldaVik.Core.Utilities.SafeDispose(ref colorBuffer);
			SeldaVik.Core.Utilities.SafeDispose(ref clipValueBuffer);
			SeldaVik.Core.Utilities.SafeDispose(ref sliceInfoBuffer);
		}
	}
}
