/*
 * Wraps a Direct3D 11 depth-stencil texture that the wrapper creates itself, registers with a
 * ResourceTracker, and later unregisters and disposes. Each public factory builds a
 * Texture2DDescription and hands it to the private constructor, which creates the texture on the
 * device and registers it. The FromTexture variants copy an existing texture's layout rather than
 * wrapping that texture. The implicit conversion to Texture2D lets the wrapper be passed wherever
 * a raw texture is expected, such as when views are built from it. Dispose balances the
 * registration made at construction.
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
    public class DepthStencil2d : IDisposable
    {
        /// <summary>
        /// Tracker this wrapper registers its texture with; the extension methods pass it on
        /// through the internal property when they build views.
        /// </summary>
        private readonly ResourceTracker resourceTracker;
        private Texture2D texture;

        public Texture2D Texture => texture;

        internal ResourceTracker ResourceTracker => resourceTracker;

        /// <summary>
        /// The texture is created first and registered only after creation succeeds. If the device
        /// rejects the description, the constructor throws and nothing is left registered with the
        /// tracker.
        /// </summary>
        private DepthStencil2d(Device device,
                               ResourceTracker resourceTracker,
                               Texture2DDescription desc)
        {
            texture = new Texture2D(device, desc);
            this.resourceTracker = resourceTracker;
            this.resourceTracker.Register(texture);
        }

        /// <summary>
        /// Builds a new depth texture that matches the source's width, height, array size, mip
        /// count and sample description. It forces depth-stencil binding, default usage, no CPU
        /// access and the requested format. The source is read only for its description and device;
        /// it is neither wrapped nor registered. When allowRead is true, the new texture is also
        /// bound as a shader resource.
        /// </summary>
        private static DepthStencil2d FromTexture(Texture2D texture,
                                                  ResourceTracker resourceTracker,
                                                  Format depthFormat,
                                                  bool allowRead)
        {
            if (texture == null)
                throw new ArgumentNullException(nameof(texture));

            // Texture2DDescription is a struct, so the edits below change a local copy and leave
            // the source texture untouched.
            var desc = texture.Description;
            desc.BindFlags = BindFlags.DepthStencil;
            desc.CpuAccessFlags = CpuAccessFlags.None;
            desc.Usage = ResourceUsage.Default;
            desc.Format = depthFormat;

            if (allowRead)
                desc.BindFlags |= BindFlags.ShaderResource;

            return new DepthStencil2d(texture.Device,
                                      resourceTracker,
                                      desc);
        }

        /// <summary>
        /// Creates a single-sample, single-mip texture bound as both depth-stencil and shader
        /// resource. The TypelessDepthFormat is cast straight to the DXGI format, because Direct3D
        /// 11 lets a depth texture also be a shader resource only when it is created typeless.
        /// </summary>
        public static DepthStencil2d CreateReadWrite(Device device,
                                                     ResourceTracker resourceTracker,
                                                     Size2 size,
                                                     TypelessDepthFormat depthFormat)
        {
            var desc =  new Texture2DDescription
            {
                ArraySize = 1,
                BindFlags = BindFlags.DepthStencil | BindFlags.ShaderResource,
                CpuAccessFlags = CpuAccessFlags.None,
                Format = (Format)depthFormat,
                Height = size.Height,
                MipLevels = 1,
                OptionFlags = ResourceOptionFlags.None,
                SampleDescription = new SampleDescription(1, 0),
                Usage = ResourceUsage.Default,
                Width = size.Width
            };

            return new DepthStencil2d(device, resourceTracker, desc);
        }

        /// <summary>
        /// Same layout as CreateReadWrite, with two differences. The numeric value of sampleCount
        /// is used directly as the DXGI sample count, and the typeless format comes from the typed
        /// DepthFormat through GetTypelessFormat.
        /// </summary>
        public static DepthStencil2d CreateReadWriteMsaa(SharpDX.Direct3D11.Device device,
                                               ResourceTracker resourceTracker,
                                               Size2 size,
                                               DepthFormat depthFormat,
                                               MsaaSampleCount sampleCount)
        {
            var desc = new Texture2DDescription
            {
                ArraySize = 1,
                BindFlags = BindFlags.DepthStencil | BindFlags.ShaderResource,
                CpuAccessFlags = CpuAccessFlags.None,
                Format = (Format)depthFormat.GetTypelessFormat(),
                Height = size.Height,
                MipLevels = 1,
                OptionFlags = ResourceOptionFlags.None,
                SampleDescription = new SampleDescription((int)sampleCount, 0),
                Usage = ResourceUsage.Default,
                Width = size.Width
            };

            return new DepthStencil2d(device, resourceTracker, desc);
        }

        /// <summary>
        /// Bound as depth-stencil only, so shaders cannot sample it. It still receives the typeless
        /// counterpart of depthFormat and can be multisampled.
        /// </summary>
        public static DepthStencil2d CreateWriteOnly(Device device,
                                                     ResourceTracker resourceTracker,
                                                     Size2 size,
                                                     DepthFormat depthFormat,
                                                     MsaaSampleCount sampleCount)
        {
            var desc = new Texture2DDescription
            {
                ArraySize = 1,
                BindFlags = BindFlags.DepthStencil,
                CpuAccessFlags = CpuAccessFlags.None,
                Format = (Format)depthFormat.GetTypelessFormat(),
                Height = size.Height,
                MipLevels = 1,
                OptionFlags = ResourceOptionFlags.None,
                SampleDescription = new SampleDescription((int)sampleCount, 0),
                Usage = ResourceUsage.Default,
                Width = size.Width
            };

            return new DepthStencil2d(device, resourceTracker, desc);
        }

        /// <summary>
        /// Read-write copy of an existing texture's layout; it takes a typeless format because the
        /// result is also a shader resource.
        /// </summary>
        public static DepthStencil2d FromTextureReadWrite(Texture2D texture,ResourceTracker resourceTracker, TypelessDepthFormat depthFormat)
        {
            return FromTexture(texture,resourceTracker, (Format)depthFormat, true);
        }

        /// <summary>
        /// Write-only copy of an existing texture's layout, using a typed depth format.
        /// </summary>
        public static DepthStencil2d FromTextureWriteOnly(Texture2D texture,ResourceTracker resourceTracker, DepthFormat depthFormat)
        {
            return FromTexture(texture, resourceTracker, (Format)depthFormat, false);
        }

        /// <summary>
        /// Returns the wrapped texture itself, not a copy. It stays owned by this wrapper and is
        /// released by Dispose.
        /// </summary>
        public static implicit operator Texture2D(DepthStencil2d depthStencil)
        {
            return depthStencil.texture;
        }

        /// <summary>
        /// Unregisters first, so the tracker is told about the texture while it is still live, then
        /// releases it through SafeDispose.
        /// </summary>
        public void Dispose()
        {
            resourceTracker.UnRegister(texture);
            SeldaVik.Core.Utilities.SafeDispose(ref texture);
        }
    }
}
