/*
 * Wraps a six-slice cube-map render target with square faces and tracks it in a ResourceTracker.
 * The factories check the device and edge length, then turn a 2D render-target preset into a cube
 * by setting array size 6 and the TextureCube option, optionally with a full mip chain. The
 * private constructor creates, caches and registers the texture, and Dispose undoes the
 * registration and releases it.
 */
using System;
using SeldaVik.Core.Graphics;
using SharpDX;
using SharpDX.Direct3D11;
using SharpDX.DXGI;
using BindFlags = SharpDX.Direct3D11.BindFlags;
using Device = SharpDX.Direct3D11.Device;
using Format = SharpDX.DXGI.Format;
using ResourceOptionFlags = SharpDX.Direct3D11.ResourceOptionFlags;
using ResourceUsage = SharpDX.Direct3D11.ResourceUsage;
using Texture2D = SharpDX.Direct3D11.Texture2D;
using Texture2DDescription = SharpDX.Direct3D11.Texture2DDescription;

namespace SeldaVik.Graphics.Direct3D11
{
    public class RenderTargetCube : IDisposable
    {
        private readonly ResourceTracker resourceTracker;
        private Texture2D texture;
        /// <summary>
        /// Edge length of each face, taken from the description's width because the faces are built
        /// square.
        /// </summary>
        private int size;
        private MsaaSampleCount sampleCount;
        private Format format;

        internal ResourceTracker ResourceTracker => resourceTracker;
        
        public int Size => size;
        public MsaaSampleCount SampleCount => sampleCount;        
        public Format Format => format;
        
        /// <summary>
        /// Raw access to the wrapped texture, the same object the implicit conversion returns.
        /// </summary>
        public Texture2D ParentTexture => texture;

        private RenderTargetCube(Device device, ResourceTracker resourceTracker, Texture2DDescription desc)
        {
            texture = new Texture2D(device, desc);
            size = desc.Width;           
            sampleCount = (MsaaSampleCount)desc.SampleDescription.Count;
            format = desc.Format;
            this.resourceTracker = resourceTracker;
            this.resourceTracker.Register(texture);
        }        

        /// <summary>
        /// Throws for a null device or a face size of zero or less.
        /// </summary>
        private static void Validate(Device device, int size)
        {
            if (device == null)
                throw new ArgumentNullException(nameof(device));
            if (size <= 0)
                throw new ArgumentOutOfRangeException("size", "Must be greater than 0");
        }

        public static RenderTargetCube SingleMip(Device device, ResourceTracker resourceTracker, int size, Format format = Format.R8G8B8A8_UNorm)
        {
            Validate(device, size);

            var desc = TextureDescriptionPresets.RenderTarget(new Size2(size, size), format);
            // Six slices, one per cube face, plus the TextureCube flag so the array can be viewed
            // as a cube.
            desc.ArraySize = 6;
            desc.OptionFlags = ResourceOptionFlags.TextureCube;

            return new RenderTargetCube(device, resourceTracker,desc);
        }

        public static RenderTargetCube WithFullMip(Device device, ResourceTracker resourceTracker, int size, Format format = Format.R8G8B8A8_UNorm)
        {
            Validate(device, size);

            var desc = TextureDescriptionPresets.RenderTarget(new Size2(size, size), format);

            // MipLevels 0 asks for the full chain, and GenerateMipMaps is combined with
            // TextureCube rather than replacing it.
            desc.MipLevels = 0;
            desc.OptionFlags = ResourceOptionFlags.TextureCube | ResourceOptionFlags.GenerateMipMaps;
            desc.ArraySize = 6;

            return new RenderTargetCube(device, resourceTracker,desc);
        }

        public static implicit operator Texture2D(RenderTargetCube renderTarget)
        {
            return renderTarget.texture;
        }

        /// <summary>
        /// Unregisters first, then releases the texture through SafeDispose.
        /// </summary>
        public void Dispose()
        {
            resourceTracker.UnRegister(texture);
            SeldaVik.Core.Utilities.SafeDispose(ref texture); 
        }        
    }
}
