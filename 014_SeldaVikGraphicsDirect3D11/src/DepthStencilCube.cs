/*
 * Wraps a cube-map depth-stencil texture built from the layout of an existing cube texture. It
 * registers the texture with a ResourceTracker on creation and unregisters and disposes it in
 * Dispose. The two public factories differ in two ways: whether the copy is also bound as a shader
 * resource, and whether they take a typeless or a typed depth format. Both route through
 * FromTexture and the private constructor.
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
    public class DepthStencilCube : IDisposable
    {
        private Texture2D texture;
        private readonly ResourceTracker resourceTracker;

        internal ResourceTracker ResourceTracker => resourceTracker;

        private DepthStencilCube(Device device,
                                 ResourceTracker resourceTracker,
                                 Texture2DDescription desc)
        {
            texture = new Texture2D(device, desc);
            this.resourceTracker = resourceTracker;
            this.resourceTracker.Register(texture);
        }

        /// <summary>
        /// Rejects a null source and a source without the TextureCube option. It copies the
        /// source's width, height, array size and sample description, then forces one mip level,
        /// depth-stencil binding, default usage, no CPU access and TextureCube as the only option
        /// flag, so any other option flags are dropped. A new texture is created on the source's
        /// device; the source itself is not wrapped.
        /// </summary>
        private static DepthStencilCube FromTexture(Texture2D texture,
                                                    ResourceTracker resourceTracker,
                                                    Format depthFormat,
                                                    bool allowRead)
        {
            if (texture == null)
                throw new ArgumentNullException(nameof(texture));
            if (!texture.Description.OptionFlags.HasFlag(ResourceOptionFlags.TextureCube))
                throw new ArgumentNullException("this texture is not a cube texture");

            var desc = texture.Description;
            desc.BindFlags = BindFlags.DepthStencil;
            desc.CpuAccessFlags = CpuAccessFlags.None;
            desc.Usage = ResourceUsage.Default;
            desc.Format = depthFormat;
            desc.MipLevels = 1;
            desc.OptionFlags = ResourceOptionFlags.TextureCube;

            if (allowRead)
                desc.BindFlags |= BindFlags.ShaderResource;

            return new DepthStencilCube(texture.Device,
                                        resourceTracker,
                                        desc);
        }

        public static DepthStencilCube FromTextureReadWrite(Texture2D texture, ResourceTracker resourceTracker, TypelessDepthFormat depthFormat)
        {
            return FromTexture(texture, resourceTracker, (Format)depthFormat, true);
        }

        public static DepthStencilCube FromTextureWriteOnly(Texture2D texture, ResourceTracker resourceTracker,DepthFormat depthFormat)
        {
            return FromTexture(texture, resourceTracker, (Format)depthFormat, false);
        }

        /// <summary>
        /// Exposes the wrapped texture itself so views can be built over it; Dispose releases it.
        /// </summary>
        public static implicit operator Texture2D(DepthStencilCube depthStencil)
        {
            return depthStencil.texture;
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
