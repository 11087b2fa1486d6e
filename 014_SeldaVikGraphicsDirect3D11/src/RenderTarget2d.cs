/*
 * Wraps a renderable 2D texture, which may be an array, mip-chained, multisampled or UAV-capable,
 * and tracks it in a ResourceTracker. Each factory validates the size, starts from a
 * TextureDescriptionPresets description, and adjusts mips, bind flags, option flags or sample
 * count. The private constructor then creates the texture, caches size, sample count, format and
 * slice count, and registers it. Extension methods use those values and the tracker to build
 * views, and Dispose unregisters and releases the texture.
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
    public class RenderTarget2d : IDisposable
    {
        private readonly ResourceTracker resourceTracker;
        private Texture2D texture;
        /// <summary>
        /// Size, sample count, format and slice count are copied from the creation description and
        /// never change afterwards.
        /// </summary>
        private Size2 size;
        private MsaaSampleCount sampleCount;
        private Format format;
        private int sliceCount;

        internal ResourceTracker ResourceTracker => resourceTracker;
        public Size2 Size => size;
        public int SliceCount => sliceCount;
        public MsaaSampleCount SampleCount => sampleCount;
        public Format Format => format;
        /// <summary>
        /// Reads the live texture description, so this is true only when a factory added
        /// UnorderedAccess.
        /// </summary>
        public bool IsComputeVisible => texture.Description.BindFlags.HasFlag(BindFlags.UnorderedAccess);
        /// <summary>
        /// Read from the texture rather than from the creation description, so a request with
        /// MipLevels = 0 reports the count Direct3D actually allocated. A full chain at 256x256
        /// reports 9.
        /// </summary>
        public int MipLevelCount => texture.Description.MipLevels;

        private RenderTarget2d(Device device, ResourceTracker resourceTracker, Texture2DDescription desc)
        {
            texture = new Texture2D(device, desc);
            size = new Size2(desc.Width, desc.Height);
            // The DXGI sample count is cast back to MsaaSampleCount, the reverse of the cast the
            // factories rely on.
            sampleCount = (MsaaSampleCount)desc.SampleDescription.Count;
            format = desc.Format;
            sliceCount = desc.ArraySize;
            this.resourceTracker = resourceTracker;
            this.resourceTracker.Register(texture);
        }

        /// <summary>
        /// Size check shared by the factories: a zero or negative width or height throws before any
        /// texture is created.
        /// </summary>
        private static void Validate(Size2 size)
        {
            if (size.Width <= 0)
                throw new ArgumentOutOfRangeException("width", "Must be greater than 0");
            if (size.Height <= 0)
                throw new ArgumentOutOfRangeException("height", "Must be greater than 0");
        }

        /// <summary>
        /// Creates an array target with sliceCount slices, at least one. generateMipChain sets
        /// MipLevels to 0, which asks Direct3D for the full chain, but unlike WithFullMip it does
        /// not add the GenerateMipMaps option.
        /// </summary>
        public static RenderTarget2d Array(Direct3D11GraphicsDevice graphicsDevice, Size2 size, int sliceCount, Format format = Format.R8G8B8A8_UNorm, bool allowUavAccess = false, bool generateMipChain = false)
        {
            Validate(size);
            
            if (sliceCount < 1)
                throw new ArgumentOutOfRangeException("sliceCount", "Must be greater than 0");

            var desc = TextureDescriptionPresets.RenderTargetArray(size, sliceCount, format);            

            if(generateMipChain)            
                desc.MipLevels = 0;
            
            if (allowUavAccess)
                desc.BindFlags |= BindFlags.UnorderedAccess;
            return new RenderTarget2d((SharpDX.Direct3D11.Device)graphicsDevice, graphicsDevice.ResourceFactory.ResourceTracker, desc);
        }

        /// <summary>
        /// One mip level, single sample; allowUavAccess adds UnorderedAccess binding.
        /// </summary>
        public static RenderTarget2d SingleMip(Direct3D11GraphicsDevice graphicsDevice, Size2 size, Format format = Format.R8G8B8A8_UNorm, bool allowUavAccess = false)
        {
            Validate(size);
            
            var desc = TextureDescriptionPresets.RenderTarget(size, format);
            if (allowUavAccess)
                desc.BindFlags |= BindFlags.UnorderedAccess;

            return new RenderTarget2d((SharpDX.Direct3D11.Device)graphicsDevice, graphicsDevice.ResourceFactory.ResourceTracker,desc);
        }

        /// <summary>
        /// MipLevels 0 requests every level down to 1x1, and the GenerateMipMaps option lets the
        /// GPU fill those levels from the top one.
        /// </summary>
        public static RenderTarget2d WithFullMip(Direct3D11GraphicsDevice graphicsDevice,Size2 size, Format format = Format.R8G8B8A8_UNorm, bool allowUavAccess = false)
        {
            Validate(size);
            
            var desc = TextureDescriptionPresets.RenderTarget(size, format);
            if(allowUavAccess)
                desc.BindFlags |= BindFlags.UnorderedAccess;
            desc.MipLevels = 0;
            desc.OptionFlags = ResourceOptionFlags.GenerateMipMaps;

            return new RenderTarget2d((SharpDX.Direct3D11.Device)graphicsDevice, graphicsDevice.ResourceFactory.ResourceTracker,desc);
        }

        /// <summary>
        /// Multisampled target whose sample description comes from GetSampleDescription on
        /// sampleCount; this factory offers no UAV option.
        /// </summary>
        public static RenderTarget2d WithMsaa(Direct3D11GraphicsDevice graphicsDevice, Size2 size, MsaaSampleCount sampleCount, Format format = Format.R8G8B8A8_UNorm)
        {
            Validate(size);
            
            var desc = TextureDescriptionPresets.RenderTarget(size, format);
            desc.SampleDescription = sampleCount.GetSampleDescription();

            return new RenderTarget2d((SharpDX.Direct3D11.Device)graphicsDevice, graphicsDevice.ResourceFactory.ResourceTracker,desc);
        }
        
        /// <summary>
        /// Creates a new single-sample texture with the same size, format, slices, mips and flags
        /// as a multisampled one, to receive its resolved contents. For example, a 4-sample
        /// 1280x720 texture yields a 1280x720 single-sample target. A texture that is already
        /// single-sampled is rejected.
        /// </summary>
        public static RenderTarget2d MsaaResolveTarget(Texture2D texture, ResourceTracker resourceTracker)
        {
            if (texture.Description.SampleDescription.Count == 1)
                throw new ArgumentException("Texture is not multisampled", "texture");

            var desc = texture.Description;
            desc.SampleDescription = new SampleDescription(1, 0);
            return new RenderTarget2d(texture.Device, resourceTracker, desc);
        }

        /// <summary>
        /// Returns the wrapped texture itself; it stays owned by this wrapper.
        /// </summary>
        public static implicit operator Texture2D(RenderTarget2d renderTarget)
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
