/*
 * Exposes a graph operator that feeds a structured position buffer into a HistoPyramid3dBuilder
 * and returns that builder. The shader collection is acquired at construction and released on
 * Dispose. The builder is kept between calls and is recreated only when the requested cell count
 * changes.
 */
using SeldaVik.Core;
using SeldaVik.Core.Attributes;
using SeldaVik.Core.Graphics;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Graphics.Direct3D11.Algorithms;
using SeldaVik.Runtime.Attributes;
using System;

namespace SeldaVik.Library.Graphics.Direct3D11.Particles
{
	[ServiceImporter]
	public class BuildHistopyramid : IDisposable
	{
		private Direct3D11GraphicsDevice graphicsDevice;
		private HistoPyramid3dBuilder builder;
		private HistoPyramidShaders shaders;

		public BuildHistopyramid(Direct3D11GraphicsDevice graphicsDevice)
		{
			this.graphicsDevice = graphicsDevice;
			shaders = this.graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<HistoPyramidShaders>(SchaderCollectionStorage.PreferShared);
		}

		public void Dispose()
		{
			graphicsDevice.ShaderCollectionFactory.Release(shaders);
		}

		[Metadata("flt.library.graphics.direct3d11.buffer.histopyramid"
							, "HistoPyramid", "Buffer", SubCategory = "Direct3D11", Help = "")]
		[Operator(false)]
		public HistoPyramid3dBuilder This(StructuredBufferReadView positionBufferView, SharpDX.Matrix transform, [Default(16)] int cellCount)
		{
			if (positionBufferView == null)
				return null;
			// Only elements of exactly 12 bytes are accepted; any other stride returns null and
			// leaves the cached builder untouched.
			if (positionBufferView.Stride != 12)
				return null;
			// A builder made for a different count is disposed and rebuilt, for example when
			// moving from 16 to 32 cells. The same count reuses it.
			if (builder != null && builder.CellCount != cellCount)
			{
				builder.Dispose();
				builder = null;
			}
			if (builder == null)
			{
				builder = new HistoPyramid3dBuilder(graphicsDevice, shaders, cellCount);
			}

			// Every element of the buffer is processed on the device's graphics context.
			builder.Apply(graphicsDevice.GraphicsContext, positionBufferView, transform, positionBufferView.ElementCount);
			return builder;
		}
	}
}
