using System;
using SeldaVik.Core.Attributes;
using SeldaVik.Graphics.Direct3D11.SceneRenderer;
using SeldaVik.Runtime.Attributes;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Graphics.Direct3D11.LayerRenderer;
using SeldaVik.Core.Graphics;
using SeldaVik.Core.Graphics.RenderPipeline;

namespace SeldaVik.Library.Graphics.Direct3D11
{
	/// <summary>
	/// Render-layer command node that draws one vertex source with one pixel material.
	/// </summary>
	[ServiceImporter]
	public class DrawObject : IDisposable
	{
		private Direct3D11GraphicsDevice graphicsDevice;
		bool enabled;
		IDirect3D11VertexSource vertexSource;
		IDirect3D11PixelMaterial pixelMaterial;
		bool disableFaceCulling;
		StencilMaterialBits stencil;

		public DrawObject(Direct3D11GraphicsDevice graphicsDevice)
		{
			if (graphicsDevice == null)
				throw new ArgumentNullException("graphicsDevice");

			this.graphicsDevice = graphicsDevice;
		}

		[OperatorAttribute(false)]
		[MetadataAttribute("flt.library.graphics.direct3d11.renderpipeline.drawobject",
			"DrawObject", "Direct3D11"
			, SubCategory = "RenderLayers", Author = "node_author",
			Help = "")]
		public RenderLayerItem SolidColor([Default(true)] bool Enabled, IDirect3D11VertexSource vertexSource, IDirect3D11PixelMaterial pixelMaterial, bool disableFaceCulling, GlowPassMode glowMode, bool receiveShadow = true,bool forceUnlit=false, bool receivePlaneReflection=true)
		{
			this.enabled = Enabled;
			this.vertexSource = vertexSource;
			this.pixelMaterial = pixelMaterial;
			this.disableFaceCulling = disableFaceCulling;
			// Every draw starts with IS_DOMINANT; the option flags are OR-ed on top.
			this.stencil = StencilMaterialBits.IS_DOMINANT;

			// ATTRACT and REPEL are exclusive enum values, so at most one user mask is set.
			if (glowMode == GlowPassMode.GLOW_ATTRACT)
				stencil |= StencilMaterialBits.USER_1mask;
			if (glowMode == GlowPassMode.GLOW_REPEL)
				stencil |= StencilMaterialBits.USER_2mask;

			if(!receiveShadow)
				stencil |= StencilMaterialBits.RECEIVE_SHADOWS_BIT_OFF;

			if (forceUnlit)
				stencil |= StencilMaterialBits.FORCE_UNLIT;

			if (receivePlaneReflection)
				stencil |= StencilMaterialBits.RECEIVE_PLANE_REFLECTION;

			return RenderLayerItem.Command
				("Draw Object", Draw);

		}


		/// <summary>
		/// Skipped silently when disabled or when either input is missing.
		/// </summary>
		void Draw(RenderLayerContext layerContext)
		{
			if (!enabled)
				return;

			if (vertexSource == null || pixelMaterial == null)
				return;

			var inputOptions = pixelMaterial.GetMaterialOptions(layerContext.RenderPhase);

			VertexSourceResult vertexResult;
			
			// The vertex source may adjust the material options; if they are incompatible nothing
			// is drawn.
			var compatible = vertexSource.CheckPixelMaterialOptions(ref inputOptions, out vertexResult);
			if (compatible)
			{
				
				var pixelShader = this.pixelMaterial.GetPixelShader(ref vertexResult, layerContext.RenderPhase);
				
				if (disableFaceCulling)
				{

					var state = graphicsDevice.RenderStates.Rasterizer.GetState(RasterizerStatePreset.NoCull);
					layerContext.GraphicsContext.State.Rasterizer = state;
				}

				// The previous stencil reference is saved so the next draw in the layer sees it
				// unchanged.
				var currentStencil = layerContext.GraphicsContext.GetStencilReference();
				layerContext.GraphicsContext.SetStencilReference((int)stencil);

				// Prepare binds state and issues the draw; Clean must then run in reverse order of
				// Prepare.
				this.pixelMaterial.Prepare(layerContext);
				this.vertexSource.Prepare(layerContext,pixelShader);
				this.vertexSource.Clean(layerContext);
				this.pixelMaterial.Clean(layerContext);

				layerContext.GraphicsContext.SetStencilReference(currentStencil);

				if (disableFaceCulling)
				{
					// Undoes the CullNone rasterizer set above; it runs only when that state was
					// changed.
					layerContext.GraphicsContext.RestoreState();
				}
			}
		}

		public void Dispose()
		{
			
		}
	}
}
