/*
 * Creates 3D render-target volumes and exposes views onto them. Both factories check the device
 * and positive extents, start from the RenderTargetVolume preset and optionally add unordered
 * access. They then pass the description to the private constructor, which creates and registers
 * the texture. The extension methods build read, render and unordered views over a RenderTarget3d
 * or WriteableTexture3d with the same tracker, and the caller owns every returned view.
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
    public class RenderTarget3d : IDisposable
    {
        private readonly ResourceTracker resourceTracker;
        private Texture3D texture;
        /// <summary>
        /// size, depth and format are copied from the description at construction, while
        /// MipLevelCount and IsComputeVisible query the live texture description on each access.
        /// </summary>
        private Size2 size;
        private int depth;
        private Format format;
        internal ResourceTracker ResourceTracker => resourceTracker;
        public Size2 Size => size;
        public int Depth => depth;
        public Format Format => format;
        public int MipLevelCount => texture.Description.MipLevels;
        /// <summary>
        /// True only when the target was made with allowUavAccess; the unordered-view methods below
        /// depend on it.
        /// </summary>
        public bool IsComputeVisible => texture.Description.BindFlags.HasFlag(BindFlags.UnorderedAccess);
        private RenderTarget3d(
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
            this.resourceTracker.Register(texture);
        }
        /// <summary>
        /// Runs before any description is built, so zero or negative extents fail with
        /// ArgumentOutOfRangeException before the device is asked to create anything.
        /// </summary>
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
        /// <summary>
        /// Gives exactly one mip level; with allowUavAccess the texture also gets the
        /// UnorderedAccess bind flag for compute writes.
        /// </summary>
        public static RenderTarget3d SingleMip(
            Device device,
            ResourceTracker resourceTracker,
            Size2 size,
            int depth,
            Format format = Format.R8G8B8A8_UNorm,
            bool allowUavAccess = false
        )
        {
            Validate(device, size, depth);
            var textureDescription = TextureDescriptionPresets.RenderTargetVolume(size, depth, format);
            if (allowUavAccess)
                textureDescription.BindFlags |= BindFlags.UnorderedAccess;
            return new RenderTarget3d(device, resourceTracker, textureDescription);
        }
        public static RenderTarget3d WithFullMip(
            Device device,
            ResourceTracker resourceTracker,
            Size2 size,
            int depth,
            Format format = Format.R8G8B8A8_UNorm,
            bool allowUavAccess = false
        )
        {
            Validate(device, size, depth);
            var textureDescription = TextureDescriptionPresets.RenderTargetVolume(size, depth, format);
            if (allowUavAccess)
                textureDescription.BindFlags |= BindFlags.UnorderedAccess;
            // MipLevels 0 makes Direct3D allocate the full chain: for example 64×32 with depth 16
            // gets 7 levels, 64 down to 1 along the largest side.
            textureDescription.MipLevels = 0;
            // GenerateMipMaps requires both the RenderTarget and ShaderResource bind flags, which
            // the RenderTargetVolume preset already sets.
            textureDescription.OptionFlags = ResourceOptionFlags.GenerateMipMaps;
            return new RenderTarget3d(device, resourceTracker, textureDescription);
        }
        /// <summary>
        /// Lets a RenderTarget3d be passed wherever a Texture3D is expected, which is how the
        /// extension methods below build their views.
        /// </summary>
        public static implicit operator Texture3D(RenderTarget3d renderTarget) => renderTarget.texture;
        public void Dispose()
        {
            resourceTracker.UnRegister(texture);
            Utilities.SafeDispose(ref texture);
        }
    }
    public static class Rendertarget3dExtensionMethods
    {
        /// <summary>
        /// Covers the whole mip chain, and validation passes because the volume preset includes
        /// ShaderResource.
        /// </summary>
        public static Texture3dReadView AcquireReadView(this RenderTarget3d renderTarget)
        {
            return new Texture3dReadView(
                renderTarget,
                renderTarget.ResourceTracker
            );
        }
        /// <summary>
        /// WriteableTexture3d also converts implicitly to Texture3D, and its preset carries
        /// ShaderResource, so the same view type works.
        /// </summary>
        public static Texture3dReadView AcquireReadView(
            this WriteableTexture3d renderTarget
        )
        {
            return new Texture3dReadView(
                renderTarget,
                renderTarget.ResourceTracker
            );
        }
        public static Texture3dRenderView AcquireRenderView(this RenderTarget3d renderTarget)
        {
            return new Texture3dRenderView(
                renderTarget,
                renderTarget.ResourceTracker
            );
        }
        /// <summary>
        /// Binds one mip level with all of its depth slices; Texture3dRenderView.MipSlice works out
        /// the slice count for that level.
        /// </summary>
        public static Texture3dRenderView AcquireMipRenderView(
            this RenderTarget3d renderTarget,
            int level
        )
        {
            return Texture3dRenderView.MipSlice(
                renderTarget,
                renderTarget.ResourceTracker,
                level
            );
        }
        /// <summary>
        /// Throws ArgumentException from the view's validation unless the target was created with
        /// allowUavAccess.
        /// </summary>
        public static Texture3dUnorderedView AcquireUnorderedView(
            this RenderTarget3d renderTarget
        )
        {
            return new Texture3dUnorderedView(
                renderTarget,
                renderTarget.ResourceTracker
            );
        }
        public static Texture3dUnorderedView AcquireUnorderedView(
            this WriteableTexture3d renderTarget
        )
        {
            return new Texture3dUnorderedView(
                renderTarget,
                renderTarget.ResourceTracker
            );
        }

        /// <summary>
        /// Produces one unordered view per mip level, with element i for level i; a target made
        /// with SingleMip yields an array of one. The caller must dispose every element.
        /// </summary>
        public static Texture3dUnorderedView[] GetIndividualMipWriteViews(
            this RenderTarget3d renderTarget
        )
        {
            var result = new Texture3dUnorderedView[renderTarget.MipLevelCount];
            for (int i = 0; i < result.Length; i++)
                result[i] = Texture3dUnorderedView.MipSlice(
                        renderTarget,
                        renderTarget.ResourceTracker,
                        i
                    );
            return result;
        }

        /// <summary>
        /// Element i sees only mip i, because each view sets MostDetailedMip to i and MipLevels to
        /// 1.
        /// </summary>
        public static Texture3dReadView[] GetIndividualMipReadViews(
            this RenderTarget3d renderTarget
        )
        {
            var result = new Texture3dReadView[renderTarget.MipLevelCount];
            for (int i = 0; i < result.Length; i++)
                result[i] = Texture3dReadView.MipSlice(
                    renderTarget,
                    renderTarget.ResourceTracker,
                    i
                );
            return result;
        }
    }
}
