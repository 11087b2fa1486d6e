/*
 * Opens a texture that was shared through a handle, registers it with a resource tracker for as
 * long as this object lives, and hands it out as a plain Texture2D through an implicit conversion;
 * Dispose unregisters the texture and then releases it.
 */
using System;
using SeldaVik.Core;
using SharpDX.Direct3D11;

namespace SeldaVik.Graphics.Direct3D11
{
	public class SharedTexture2d : IDisposable
	{
		private readonly ResourceTracker resourceTracker;
		private Texture2D texture;
		internal ResourceTracker ResourceTracker => resourceTracker;
		public SharedTexture2d(Device device, ResourceTracker resourceTracker, IntPtr sharedHandle)
		{
			if (sharedHandle == IntPtr.Zero)
			{
				throw new ArgumentException("sharedHandle", "empty pointer");
			}

			texture = device.OpenSharedResource<Texture2D>(sharedHandle);
			this.resourceTracker = resourceTracker;
			this.resourceTracker.Register(texture);
		}

		public static implicit operator Texture2D(SharedTexture2d texture)
		{
			return texture.texture;
		}

		public void Dispose()
		{
			resourceTracker.UnRegister(texture);
			Utilities.SafeDispose(ref texture);
		}
	}
}
