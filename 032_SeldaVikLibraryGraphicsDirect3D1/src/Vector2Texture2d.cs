/*
 * Packs a spread of Vector2 values into an immutable width × height texture with two 32-bit floats
 * per texel and returns its read view. Each call disposes the previous view first, and an empty
 * spread returns null.
 */
using SeldaVik.Core;
using SeldaVik.Core.Attributes;
using SeldaVik.Core.Collections;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Runtime.Attributes;
using SharpDX.DXGI;
using System;

namespace SeldaVik.Library.Graphics.Direct3D11
{
	[ServiceImporter]
	public class Vector2Texture2d: IDisposable
	{
		private Direct3D11GraphicsDevice graphicsDevice;
		private Texture2dReadView readView;

		public Vector2Texture2d(Direct3D11GraphicsDevice graphicsDevice)
		{
			if (graphicsDevice == null)
				throw new ArgumentNullException(nameof(graphicsDevice));
			this.graphicsDevice = graphicsDevice;
		}

		[Metadata("flt.library.graphics.direct3d11.textures.vector2d",
			  "VectorTexture2D",
			  "Direct3D11", SubCategory = "", Help = "")]
		[Operator(false)]
		[FlowControl("Apply", true)]
		public Texture2dReadView Create(Spread<SharpDX.Vector2> data 
										, int width = 16, int height = 16)
		{
			Dispose();
			if (data.SliceCount > 0)
			{
				// Each texel takes 8 bytes, so the default 16 × 16 needs 2048 bytes with rows 128
				// bytes apart.
				using (var dataStream = new SharpDX.DataStream(width * height * 8, true, true))
				{
					var voxelcount = width * height;
					// Texel i is filled from data[i], row by row, for width × height entries.
					for (int i = 0; i < voxelcount; i++)
					{
						dataStream.Write(data[i]);
					}
					dataStream.Position = 0;
					// Only the read view is kept; the texture handle is disposed once the view is
					// acquired.
					using (var texture = graphicsDevice
									.ResourceFactory
									.CreateImmutableTexture2d(
													new SharpDX.Size2(width, height),
													Format.R32G32_Float,
													new SharpDX.DataRectangle(dataStream.DataPointer, width * 8)))
					{
						readView = texture.AcquireReadView();


					}
				}
			}
			return readView;
		}

		public void Dispose()
		{
			Utilities.SafeDispose(ref this.readView);

		}
	}
}
