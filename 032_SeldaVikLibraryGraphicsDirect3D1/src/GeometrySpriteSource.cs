/*
 * Supplies sprites as points from a Geometry. This stores the geometry and an optional vertex
 * texture. Attach then binds the geometry with the richest vertex layout it accepts, sets a
 * point-list topology and picks a pipeline state from SpriteShadersGeometrySource. Draw issues one
 * point per vertex, so it relies on Attach having run first on the same context, which is the
 * order SpriteRenderer uses.
 */
using System;
using SeldaVik;
using SeldaVik.Runtime.Attributes;
using SeldaVik.Core.Collections;
using SeldaVik.Core.Attributes;
using SeldaVik.Core.Graphics;
using SeldaVik.Graphics.Direct3D11;
using SharpDX;
using SharpDX.Direct3D11;
using LayerRenderer = SeldaVik.Graphics.Direct3D11.LayerRenderer;

namespace SeldaVik.Library.Graphics.Direct3D11
{
	[ServiceImporter]
	public class GeometrySpriteSource : IDisposable, ISpriteSource
	{
		Direct3D11GraphicsDevice graphicsDevice;

		SpriteShadersGeometrySource spriteShaders;

		Geometry geometry;
		Texture2DReadView vertexTexture;

		public GeometrySpriteSource(Direct3D11GraphicsDevice graphicsDevice)
		{
			if (graphicsDevice == null)
				throw new ArgumentNullException("graphicsDevice");
			this.graphicsDevice = graphicsDevice;

			// The shader set is built once per instance, and Attach only reads its binding
			// contexts and pipeline states.
			this.spriteShaders = SpriteShadersGeometrySource.Create(this.graphicsDevice);

		}

		/// <summary>
		/// Returns itself so the node's output is the ISpriteSource; it only records inputs, and a
		/// null geometry makes Enabled false, so SpriteRenderer skips both Attach and Draw.
		/// </summary>
		[Metadata("flt.library.graphics.direct3d11.layers.geometryspritesource", "GeometrySource", "Direct3D11", SubCategory = "Sprites", Author = "daldetro", Help = "")]
		[Operator(false)]
		public ISpriteSource This(Geometry geometry, Texture2DReadView vertexTexture)
		{
			// Save effect inputs for Attach
			this.geometry = geometry;
			this.vertexTexture = vertexTexture;
			return this;
		}

		#region ISpriteSource
		public bool Enabled
		{
			get { return geometry != null; }
		}

		public void Attach(LayerRenderer.RenderLayerContext layerContext, bool isTextured, bool isTextureArray, bool enableAlphaClip)
		{
			if (geometry != null)
			{
				var graphicsContext = layerContext.GraphicsContext;
				
				#region Attaching data
				// The vertex texture decides which layouts are tried first: with it,
				// position+texcoord+color and then position+texcoord; without it, position+color.
				// Position-only is the last fallback in both cases.
				bool useTextureCoords = (vertexTexture != null);
				bool foundVertexColor = false;
				bool attachedGeometry = false;

				if (useTextureCoords)
				{
					attachedGeometry = graphicsContext.TryAttachGeometry(geometry, spriteShaders.PositionTexCoordColorContext);
					if (attachedGeometry)
					{
						foundVertexColor = true;
					}
					else
					{
						// If even the texcoord layout fails, texture use is switched off, so the
						// texture is not bound and the shader choice below ignores it.
						attachedGeometry = graphicsContext.TryAttachGeometry(geometry, spriteShaders.PositionTexCoordContext);
						if (!attachedGeometry)
							useTextureCoords = false;
					}
				}
				else
				{
					#region no valid texture, check vertex color
					attachedGeometry = graphicsContext.TryAttachGeometry(geometry, spriteShaders.PositionColorContext);
					if (attachedGeometry)
					{
						foundVertexColor = true;
					}
					#endregion
				}
				
				if (!attachedGeometry)
				{
					attachedGeometry = graphicsContext.TryAttachGeometry(geometry, spriteShaders.PositionContext);
				}

				// If no layout fits, no topology, bindings or pipeline state are set.
				if (!attachedGeometry)
				{
					return;
				}

				// Each vertex becomes one point primitive for the geometry shader stage of the
				// chosen pipeline state.
				layerContext.GraphicsContext.SetPrimitiveTopology(SharpDX.Direct3D.PrimitiveTopology.PointList);

				if (useTextureCoords)
				{
					// Vertex-stage slot 0 gets the texture with a point-clamp sampler, so reads
					// take single texels without filtering.
					graphicsContext.ResourceBindings.AttachTextureReadView(vertexTexture, 0, ResourceBindingStageFlags.Vertex);
					graphicsContext.ResourceBindings.AttachSampler(graphicsDevice.RenderStates.Sampler.GetState(SamplerStatePreset.PointClamp), 0, ResourceBindingStageFlags.Vertex);
				}
				#endregion

				#region Choosing shader
				// We have four possible shader combinations
				// Both texture coordinate and constant color
				// Constant color only
				// Both texture coordinate and vertex color
				// Vertex color only

				if (useTextureCoords && foundVertexColor)
				{
					// Example: with a vertex texture, a geometry carrying texcoords and color, a
					// renderer texture and alpha clip on, VertexColor_TextureSpriteColor_AlphaClip
					// is set. Alpha clip only matters when isTextured is true.
					if (isTextured)
					{
						if (enableAlphaClip)
						{
							graphicsContext.SetPipelineState(spriteShaders.VertexColor_TextureSpriteColor_AlphaClip);
							return;
						}
						else
						{
							graphicsContext.SetPipelineState(spriteShaders.VertexColor_TextureSpriteColor_TextureColor);
							return;
						}
					}
					else
					{
						graphicsContext.SetPipelineState(spriteShaders.VertexColor_TextureSpriteColor);
						return;
					}
				}

				if (useTextureCoords)
				{
					if (isTextured)
					{
						if (enableAlphaClip)
						{
							graphicsContext.SetPipelineState(spriteShaders.TextureSpriteColor_AlphaClip);
							return;
						}
						else
						{
							graphicsContext.SetPipelineState(spriteShaders.TextureSpriteColor_TextureColor);
							return;
						}
					}
					else
					{
						graphicsContext.SetPipelineState(spriteShaders.TextureSpriteColor);
						return;
					}

				}

				if (foundVertexColor)
				{
					if (isTextured)
					{
						if (enableAlphaClip)
						{
							graphicsContext.SetPipelineState(spriteShaders.VertexColor_AlphaClip);
							return;
						}
						else
						{
							graphicsContext.SetPipelineState(spriteShaders.VertexColor_TextureColor);
							return;
						}
					}
					else
					{
						graphicsContext.SetPipelineState(spriteShaders.VertexColor);
						return;
					}

				}


				// Neither texcoords nor vertex color matched, so only the renderer texture and
				// alpha clip decide the state.
				if (isTextured)
				{
					if (enableAlphaClip)
					{
						graphicsContext.SetPipelineState(spriteShaders.TextureConstant_AlphaClip);
						return;
					}
					else
					{
						graphicsContext.SetPipelineState(spriteShaders.TextureConstant);
						return;
					}
				}
				else
				{
					graphicsContext.SetPipelineState(spriteShaders.Constant);
					return;
				}
				#endregion
			}
		}

		public void Draw(LayerRenderer.RenderLayerContext layerContext)
		{
			geometry.DrawPerVertex(layerContext.GraphicsContext);
		}
		#endregion

			#region IDisposable
		public void Dispose()
		{

		}
		#endregion

	}
}
