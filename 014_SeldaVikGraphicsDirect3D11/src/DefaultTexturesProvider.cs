/*
 * Creates two 1×1 immutable RGBA8 textures, one filled white and one black, and keeps only a
 * shader read view of each for reuse; Dispose releases both views.
 */
using System;
using System.Runtime.CompilerServices;
using SeldaVik.Core;
using SharpDX;
using SharpDX.Direct3D11;
using SharpDX.DXGI;
using Device = SharpDX.Direct3D11.Device;
using Utilities = SeldaVik.Core.Utilities;

namespace SeldaVik.Graphics.Direct3D11
{
	public class DefaultTexturesProvider : IDisposable
	{
		private Texture2dReadView whiteTexture;
		private Texture2dReadView blackTexture;
		public Texture2dReadView WhiteTexture => whiteTexture;
		public Texture2dReadView BlackTexture => blackTexture;
		public unsafe DefaultTexturesProvider(Device device, ResourceTracker resourceTracker)
		{
			{
				// All bits set gives 0xFF in each of the four RGBA8 channels, so this texture is
				// opaque white.
				var pixel = uint.MaxValue;
				// The pointer refers to a stack local, so the texture must be created inside this
				// block; an immutable texture takes its data at creation.
				DataRectangle dataRectangle = new DataRectangle((IntPtr)(&pixel), 1);
                using (var tex = ImmutableTexture2d.SingleSlice(device, resourceTracker, new Size2(1, 1), Format.R8G8B8A8_UNorm, dataRectangle))
                    whiteTexture = tex.AcquireReadView();
			}
			{
				// Zero in every channel, so this texture is black with alpha 0 as well.
				var pixel = uint.MinValue;
				DataRectangle dataRectangle = new DataRectangle((IntPtr)(&pixel), 1);
                using (var tex = ImmutableTexture2d.SingleSlice(device, resourceTracker, new Size2(1, 1), Format.R8G8B8A8_UNorm, dataRectangle))
				    blackTexture = tex.AcquireReadView();
			}
		}
		public void Dispose()
		{
			Utilities.SafeDispose(ref whiteTexture);
			Utilities.SafeDispose(ref blackTexture);
		}
	}
}
