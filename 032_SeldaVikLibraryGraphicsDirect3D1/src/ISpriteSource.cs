/*
 * Sprite source contract used by SpriteRenderer, which checks Enabled, calls Attach with texture,
 * texture-array and alpha-clip flags, binds its own resources, then calls Draw.
 */
using SeldaVik;
using SeldaVik.Runtime.Attributes;
using SeldaVik.Core.Collections;
using SeldaVik.Core.Attributes;
using SharpDX;
using Color = SharpDX.Color4;
using LayerRenderer = SeldaVik.Graphics.Direct3D11.LayerRenderer;

namespace SeldaVik.Library.Graphics.Direct3D11
{
	public interface ISpriteSource
	{
		bool Enabled { get; }
		void Attach(LayerRenderer.RenderLayerContext layerContext, bool isTextured, bool isTextureArray, bool enableAlphaClip);
		void Draw(LayerRenderer.RenderLayerContext layerContext);
	}
}
