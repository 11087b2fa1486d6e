/*
 * Builds the Direct3D 11 texture descriptions used by the texture and render target factories.
 * Each preset fixes one mip level, no CPU access and no option flags. The presets differ only in
 * dimension, bind flags, usage and array size. Callers may adjust the returned struct, as
 * RenderTarget3d does with MipLevels, OptionFlags and bind flags.
 */
using SharpDX;
using SharpDX.Direct3D11;
using SharpDX.DXGI;

namespace SeldaVik.Graphics.Direct3D11
{
    public static class TextureDescriptionPresets
    {                                                 
        /// <summary>
        /// Bound both as a render target and as a shader input, so it can be drawn into and then
        /// sampled.
        /// </summary>
        public static Texture2DDescription RenderTarget(Size2 size, Format format)
        {
            return new Texture2DDescription()
            {
                ArraySize = 1,
                BindFlags = BindFlags.RenderTarget
                        | BindFlags.ShaderResource,
                CpuAccessFlags = CpuAccessFlags.None,
                Format = format,
                Height = size.Height,
                MipLevels = 1,
                OptionFlags = ResourceOptionFlags.None,
                SampleDescription = new SampleDescription(1, 0),
                Usage = ResourceUsage.Default,
                Width = size.Width
            };
        }
        /// <summary>
        /// Same bindings as RenderTarget, with sliceCount slices that share one size and format.
        /// </summary>
        public static Texture2DDescription RenderTargetArray(Size2 size, int sliceCount, Format format)
        {
            return new Texture2DDescription()
            {
                ArraySize = sliceCount,
                BindFlags = BindFlags.RenderTarget
                        | BindFlags.ShaderResource,
                CpuAccessFlags = CpuAccessFlags.None,
                Format = format,
                Height = size.Height,
                MipLevels = 1,
                OptionFlags = ResourceOptionFlags.None,
                SampleDescription = new SampleDescription(1, 0),
                Usage = ResourceUsage.Default,
                Width = size.Width
            };
        }
        /// <summary>
        /// Immutable usage needs the initial data at creation and allows no later writes, so
        /// ShaderResource is the only binding.
        /// </summary>
        public static Texture2DDescription Immutable(Size2 size, Format format)
        {
            return new Texture2DDescription()
            {
                ArraySize = 1,
                BindFlags = BindFlags.ShaderResource,
                CpuAccessFlags = CpuAccessFlags.None,
                Format = format,
                Height = size.Height,
                MipLevels = 1,
                OptionFlags = ResourceOptionFlags.None,
                SampleDescription = new SampleDescription(1, 0),
                Usage = ResourceUsage.Immutable,
                Width = size.Width
            };
        }
        /// <summary>
        /// Texture3DDescription has no array size or sample description; Depth is the third extent
        /// instead.
        /// </summary>
        public static Texture3DDescription RenderTargetVolume(Size2 size, int depth, Format format)
        {
            return new Texture3DDescription()
            {
                Depth = depth,
                BindFlags = BindFlags.RenderTarget
                        | BindFlags.ShaderResource,
                CpuAccessFlags = CpuAccessFlags.None,
                Format = format,
                Height = size.Height,
                MipLevels = 1,
                OptionFlags = ResourceOptionFlags.None,
                Usage = ResourceUsage.Default,
                Width = size.Width
            };
        }
        /// <summary>
        /// UnorderedAccess replaces RenderTarget, so compute shaders can write the volume and
        /// shaders can read it, but it cannot be drawn into.
        /// </summary>
        public static Texture3DDescription ComputeOnlyWriteVolume(Size2 size, int depth, Format format)
        {
            return new Texture3DDescription()
            {
                Depth = depth,
                BindFlags = BindFlags.UnorderedAccess
                        | BindFlags.ShaderResource,
                CpuAccessFlags = CpuAccessFlags.None,
                Format = format,
                Height = size.Height,
                MipLevels = 1,
                OptionFlags = ResourceOptionFlags.None,
                Usage = ResourceUsage.Default,
                Width = size.Width
            };
        }
        /// <summary>
        /// Maps Int3 X, Y and Z to width, height and depth; as with Immutable, the data must be
        /// supplied at creation, as ImmutableTexture3d.SingleArray does.
        /// </summary>
        public static Texture3DDescription Immutable3d(Int3 size, Format format)
        {
            return new Texture3DDescription()
            {
                BindFlags = BindFlags.ShaderResource,
                CpuAccessFlags = CpuAccessFlags.None,
                Format = format,
                Height = size.Y,
                MipLevels = 1,
                OptionFlags = ResourceOptionFlags.None,
                Usage = ResourceUsage.Immutable,
                Width = size.X,
                Depth = size.Z
            };
        }
    }
}
