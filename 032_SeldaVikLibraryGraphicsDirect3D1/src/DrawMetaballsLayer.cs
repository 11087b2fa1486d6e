/*
 * Exposes a render-layer operator that draws metaball instances from a structured buffer into the
 * layer's volume write view. The operator stores the buffer, instance count and cubic flag in
 * fields and returns a command. The renderer later invokes Draw, which reads those fields, so
 * drawing uses the values from the latest operator call.
 */
using System;
using SeldaVik.Core;
using SeldaVik.Core.Attributes;
using SeldaVik.Core.IO;
using SeldaVik.Core.Input;
using SeldaVik.Core.Maths;
using SeldaVik.Graphics;
using SeldaVik.Graphics.Direct2D;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Graphics.Direct3D11.Algorithms;
using SeldaVik.Graphics.Direct3D11.Compositing;
using SeldaVik.Graphics.Direct3D11.LayerRenderer;
using SeldaVik.Graphics.Direct3D11.SceneRenderer;
using SeldaVik.Library.Graphics.Direct3D11;
using SeldaVik.Runtime;
using SeldaVik.Runtime.Attributes;
using SharpDX;
using SharpDX.DXGI;

namespace SeldaVik.Library.Graphics.Direct3D11
{
	[ServiceImporter]
	public class DrawMetaballsLayer : IDisposable
	{
		private Direct3D11GraphicsDevice graphicsDevice;
		private DrawMetaballs drawer;
		private int instanceCount;
		private StructuredBufferReadView inputView;
		private bool cubic;

		public DrawMetaballsLayer(Direct3D11GraphicsDevice graphicsDevice)
		{
			if(graphicsDevice==null)
			{
				throw new ArgumentNullException("graphicsDevice");
			}
			this.graphicsDevice = graphicsDevice;
			drawer = new DrawMetaballs( graphicsDevice);
		}

		[Metadata("flt.library.graphics.direct3d11.layers.drawmetaballs", "Metaballs", "RenderLayers", SubCategory="Volume", Author="jdoe", Help="")]
		[Operator]
		public RenderLayerItem SolidColor(
			RenderState renderState,
			StructuredBufferReadView inputView,
			int instanceCount,
			bool cubic,
			bool useInputViewCount=true)
		{
			this.inputView = inputView;
			// When useInputViewCount is set and a buffer is supplied, the buffer's ElementCount
			// overrides the instanceCount input. For example, a 256-element buffer with
			// instanceCount 10 draws 256, while a null buffer falls back to 10.
			this.instanceCount = useInputViewCount && inputView != null ?inputView.ElementCount : instanceCount;
			this.cubic = cubic;
			return RenderLayerItem.Command("Metaballs", Draw);
		}

		private void Draw(RenderLayerContext layerContext)
		{
			if(inputView!=null)
			{
				var context=layerContext.GraphicsContext;
				drawer.Apply(context, inputView, instanceCount, layerContext.VolumeWriteView, true, cubic);
			}
		}

		public void Dispose()
		{
			SeldaVik.Core.Utilities.SafeDispose(ref drawer);
		}
	}
}
