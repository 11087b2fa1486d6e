/*
 * Wraps a CPU-readable staging texture, built either to match another texture's description or
 * from a given size and format. It hands out stream readers, and each reader keeps one subresource
 * mapped for reading until the reader is disposed.
 */
using System;
using SeldaVik.Core.Graphics;
using SharpDX;
using SharpDX.Direct3D11;
using SharpDX.DXGI;
using Device = SharpDX.Direct3D11.Device;

namespace SeldaVik.Graphics.Direct3D11
{
	public class StagingTexture2d : IDisposable
	{
		Texture2D texture;
		public int Width => texture.Description.Width;
		public int Height => texture.Description.Height;
		public Format Format => texture.Description.Format;

		private StagingTexture2d(Device device, Texture2DDescription desc)
		{
			texture = new Texture2D(device, desc);
		}
		public static StagingTexture2d FromTexture(Texture2D texture)
		{
			if (texture == null)
			{
				throw new ArgumentNullException("texture");
			}

			// Size, format, mip count and array count are kept from the source. All bind flags are
			// dropped and staging usage with CPU read access is requested, which is what a
			// CPU-readable copy needs.
			Texture2DDescription desc = texture.Description;
			desc.BindFlags = BindFlags.None;
			desc.CpuAccessFlags = CpuAccessFlags.Read;
			desc.Usage = ResourceUsage.Staging;

			return new StagingTexture2d(texture.Device, desc);
		}

		public static StagingTexture2d Create(Device device, Size2 size, Format format)
		{
			// The result is a single-mip, single-slice, non-multisampled texture with no bind
			// flags, since staging textures cannot be bound to the pipeline.
			Texture2DDescription desc = new Texture2DDescription
			{
				ArraySize = 1,
				BindFlags = BindFlags.None,
				CpuAccessFlags = CpuAccessFlags.Read,
				Format = format,
				Height = size.Height,
				MipLevels = 1,
				OptionFlags = ResourceOptionFlags.None,
				SampleDescription = new SharpDX.DXGI.SampleDescription(1, 0),
				Usage = ResourceUsage.Staging,
				Width = size.Width
			};

			return new StagingTexture2d(device, desc);
		}

		public Texture2dStreamReader AcquireReadStream(DeviceContext deviceContext, int mipSlice = 0, int arraySlice = 0)
		{
			return new Texture2dStreamReader(deviceContext, texture, mipSlice, arraySlice);
		}

		public static implicit operator Texture2D(StagingTexture2d texture)
		{
			return texture.texture;
		}

		public void Dispose()
		{
			if (texture != null)
			{
				texture.Dispose();
				texture = null;
			}
		}
	}
}
