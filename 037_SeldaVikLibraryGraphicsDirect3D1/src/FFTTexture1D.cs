/*
 * Turns an FFT spectrum into a one-dimensional float texture, one texel per bin, and keeps the
 * read view it returns until the next call or Dispose. Each Create releases the old view before
 * building a new one from the spectrum's data.
 */
using System;
using SharpDX;
using SharpDX.Direct3D11;
using SharpDX.DXGI;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Core;
using SeldaVik.Core.IO;
using SeldaVik.Core.Attributes;
using SeldaVik.Core.Collections;
using SeldaVik.Core.Multimedia;
using SeldaVik.Core.Multimedia.Audio;
using SeldaVik.Graph.Interface;
using SeldaVik.Runtime;
using SeldaVik.Runtime.Graph;
using SeldaVik.Runtime.Attributes;

namespace SeldaVik.Library.Graphics.Direct3D11
{
	[ServiceImporterAttribute()]
	public class FFTTexture1D : IDisposable
	{
		Direct3D11GraphicsDevice graphicsDevice;
		/// <summary>
		/// The view given out by Create. This object owns it, and Create or Dispose releases it.
		/// </summary>
		Texture1dReadView readView;
		
		public FFTTexture1D(Direct3D11GraphicsDevice graphicsDevice)
		{
			if (graphicsDevice == null)
				throw new ArgumentNullException("graphicsDevice");

			this.graphicsDevice = graphicsDevice;
		}

		[MetadataAttribute("flt.library.graphics.direct3d11.textures.fft", "FFTTexture1D", "Direct3D11", SubCategory = "", Author = "daldetro", Help = "")]
		[OperatorAttribute(false)]
		[FlowControlAttribute("Apply", true)]
		public Texture1dReadView Create(FFTSpectrum input)
		{
			// First clean up
			Dispose();
			
			// Create the texture
			if (input != null && input.Data != null && input.Size > 0)
			{
				// The buffer size is bins × channels × 4 bytes. For example, Size 512 with
				// ChannelCount 2 gives 512 × 2 × 4 = 4096 bytes.
				using (var data = new DataStream(input.Size * input.ChannelCount * sizeof(float), true, true))
				{
					data.WriteRange(input.Data);
					// WriteRange leaves the stream at its end, so it is rewound for the texture
					// upload to read from the first byte.
					data.Position = 0;
					// A ChannelCount of 2 packs both channels into one R32G32 texel. Any other
					// count is read as a single R32 channel.
					var format = input.ChannelCount == 2 ? Format.R32G32_Float : Format.R32_Float;
					using (var tex = ImmutableTexture1d.SingleArray((SharpDX.Direct3D11.Device)graphicsDevice, graphicsDevice.ResourceFactory.ResourceTracker, input.Size, format, data))
					{
						readView = new Texture1dReadView(tex, graphicsDevice.ResourceFactory.ResourceTracker);
					}
				}
			}
			
			return readView;
		}

		public void Dispose()
		{
			// Releases the last view from Create. Create also calls this at its start to drop the
			// previous result.
			SeldaVik.Core.Utilities.SafeDispose(ref readView);
		}
	}
}
