/*
 * Creates a 3D texture for compute-shader output. SingleMip checks the device and positive
 * extents, builds the ComputeOnlyWriteVolume description and passes it to the private constructor.
 * The constructor creates the texture, caches size, depth and format, and registers the texture
 * with the tracker. Views come from the extension methods in Rendertarget3dExtensionMethods.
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
    public class WriteableTexture3d : IDisposable
    {
        private readonly ResourceTracker resourceTracker;
        private Texture3D texture;
        private Size2 size;
        private int depth;
        private Format format;
        internal ResourceTracker ResourceTracker => resourceTracker;
        public Size2 Size => size;
        public int Depth => depth;
        /// <summary>
        /// Combines the cached 2D size with depth: for example 64×64 with depth 32 gives (64, 64,
        /// 32).
        /// </summary>
        public Int3 Size3 => new Int3(size.Width, size.Height, depth);
        public Format Format => format;
        /// <summary>
        /// SingleMip is the only factory, and its preset sets MipLevels to 1, so this reads 1 for
        /// every instance.
        /// </summary>
        public int MipLevelCount => texture.Description.MipLevels;
        /// <summary>
        /// Likewise true for every instance, because the preset always includes UnorderedAccess.
        /// </summary>
        public bool IsComputeVisible => texture.Description.BindFlags.HasFlag(BindFlags.UnorderedAccess);
        private WriteableTexture3d(
            Device device,
            ResourceTracker resourceTracker,
            Texture3DDescription desc
        )
        {
            texture = new Texture3D(device, desc);
            this.size = new Size2(desc.Width, desc.Height);
            this.depth = desc.Depth;
            this.format = desc.Format;
            this.resourceTracker = resourceTracker;
            // Registered only after creation succeeds, so a failing Texture3D constructor leaves
            // nothing in the tracker.
            this.resourceTracker.Register(texture);
        }
        private static void Validate(
            Device device,
            Size2 size,
            int depth
        )
        {
            if (device == null)
                throw new ArgumentNullException(nameof(device));
            if (size.Width <= 0)
                throw new ArgumentOutOfRangeException("width", "Must be greater than 0");
            if (size.Height <= 0)
                throw new ArgumentOutOfRangeException("height", "Must be greater than 0");
            if (depth <= 0)
                throw new ArgumentOutOfRangeException(nameof(depth), "Must be greater than 0");
        }
        public static WriteableTexture3d SingleMip(
            Device device,
            ResourceTracker resourceTracker,
            Size2 size,
            int depth,
            Format format = Format.R8G8B8A8_UNorm
        )
        {
            Validate(device, size, depth);
            var textureDescription = TextureDescriptionPresets.ComputeOnlyWriteVolume(size, depth, format);
            return new WriteableTexture3d(device, resourceTracker, textureDescription);
        }
        /// <summary>
        /// Lets view constructors accept the wrapper directly; the wrapper keeps ownership of the
        /// texture.
        /// </summary>
        public static implicit operator Texture3D(WriteableTexture3d texture) => texture.texture;
        public void Dispose()
        {
            // Unregisters before disposing, the reverse of the constructor's order.
            resourceTracker.UnRegister(texture);
            Utilities.SafeDispose(ref texture);
        }
    }
}
