/*
 * Wraps a Direct3D 11 3D texture whose contents are fixed at creation. SingleArray builds an
 * immutable description, uploads one data box and registers the result with the resource tracker.
 * AcquireReadView hands out shader views, and Dispose unregisters and releases the texture.
 */
using SeldaVik.Core;
using SharpDX;
using SharpDX.Direct3D11;
using SharpDX.DXGI;
using System;
using Device = SharpDX.Direct3D11.Device;
using Utilities = SeldaVik.Core.Utilities;

namespace SeldaVik.Graphics.Direct3D11
{
    public class ImmutableTexture3d : IDisposable
    {
        private readonly ResourceTracker resourceTracker;
        private Texture3D texture;
        internal ResourceTracker ResourceTracker => resourceTracker;
        private ImmutableTexture3d(
            Texture3D texture,
            ResourceTracker resourceTracker
        )
        {
            this.texture = texture;
            this.resourceTracker = resourceTracker;
            // The tracker is used without a null check, so resourceTracker must be non-null;
            // Dispose later removes this same registration.
            this.resourceTracker.Register(this.texture);
        }
        public static ImmutableTexture3d SingleArray(
            Device device,
            ResourceTracker resourceTracker,
            Int3 size,
            Format format,
            DataBox dataBox
        )
        {
            if (device == null)
                throw new ArgumentNullException(nameof(device));

            var description = TextureDescriptionPresets.Immutable3d(size, format);
            // The one DataBox fills the only mip level, since Immutable3d sets MipLevels to 1;
            // immutable usage allows no later writes.
            var texture = new Texture3D(device, description, new[] { dataBox });
            return new ImmutableTexture3d(texture, resourceTracker);
        }
        /// <summary>
        /// Each call creates a new view, which the caller must dispose.
        /// </summary>
        public Texture3dReadView AcquireReadView()
        {
            return new Texture3dReadView(
                texture,
                resourceTracker
            );
        }
        public static implicit operator Texture3D(ImmutableTexture3d texture) => texture.texture;
        public void Dispose()
        {
            resourceTracker.UnRegister(texture);
            Utilities.SafeDispose(ref texture);
        }
    }
}
