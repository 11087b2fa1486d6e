/*
 * Exposes a render-layer operator that sets up a geometry-shader distance-field drawer and returns
 * a command that draws into the layer's volume render view. The operator call only stores the
 * generator, transform and enabled flag. Drawing happens later, when the renderer invokes the
 * returned command, so it uses whatever the most recent operator call set.
 */
using System;
using SeldaVik.Core;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Graphics.Direct3D11.Algorithms;
using SeldaVik.Graphics.Direct3D11.LayerRenderer;
using SeldaVik.Runtime;
using SeldaVik.Runtime.Attributes;
using SharpDX;

namespace SeldaVik.Library.Graphics.Direct3D11
{
	[ServiceImporter]
	public class DistanceFieldGSLayer: IDisposable
	{
		/// <summary>
		/// Created once per node and reused; SolidColor overwrites its Generator and
		/// BoundingBoxTransform on every call.
		/// </summary>
		private DistanceFieldGeneratorGS drawer;
		
		private bool enabled;

		public DistanceFieldGSLayer(Direct3D11GraphicsDevice graphicsDevice)
		{
			if(graphicsDevice==null)
			{
				throw new ArgumentNullException("graphicsDevice");
			}
			drawer=new DistanceFieldGeneratorGS(graphicsDevice);
		}

		[Metadata("flt.library.graphics.direct3d11.layers.buildsdfgs", "BuildSDF_GS", "Direct3D11", SubCategory="RenderLayers", Author="jdoe", Help="")]
		[Operator]
		public RenderLayerItem SolidColor(
			IPixelDistanceFieldGenerator generator,
			Matrix transform,
			bool enabled=true)
		{
			drawer.Generator=generator;
			drawer.BoundingBoxTransform=transform;
			this.enabled=enabled;
			return RenderLayerItem.Command("Distance Field - GS", Draw);
		}

		private void Draw(RenderLayerContext layerContext)
		{
			if(!enabled)
			{
				return;
			}
			// Without a volume render view there is no target, so nothing is drawn; otherwise the
			// view's depth (Size.Z) is passed to the drawer.
			if(layerContext.VolumeRenderView!=null)
			{
				drawer.Draw(layerContext.GraphicsContext, layerContext.VolumeRenderView.Size.Z);
			}
		}

		public void Dispose()
		{
			SeldaVik.Core.Utilities.SafeDispose(ref drawer);
		}
	}
}
