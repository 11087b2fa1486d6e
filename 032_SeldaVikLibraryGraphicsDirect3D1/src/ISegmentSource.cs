/*
 * Segment source contract: check Enabled, then Attach with the layer context and whether a texture
 * is bound, then Draw on that context.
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
	public interface ISegmentSource
	{
		bool Enabled { get; }
		void Attach(LayerRenderer.RenderLayerContext layerContext, bool isTextured);
		void Draw(LayerRenderer.RenderLayerContext layerContext);
	}
}
