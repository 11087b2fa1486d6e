/*
 * Produces Direct3D 11 Texture1D descriptions for shader-readable 1D textures with one mip level,
 * differing only in usage, CPU access and array size. Each call returns a new struct value, so a
 * caller can change its copy without affecting others.
 */
using SharpDX.Direct3D11;
using SharpDX.DXGI;

namespace SeldaVik.Graphics.Direct3D11
{
    /// <summary>
    /// Consumed by DynamicTexture1d and ImmutableTexture1d, which pass their validated width and
    /// format straight through.
    /// </summary>
    public static class Texture1dDescriptionPresets
    {
        /// <summary>
        /// Used by the simple immutable 1d texture SingleArray method
        /// </summary>
        public static Texture1DDescription Immutable(
            int width,
            Format format)
        {
            // Immutable usage means the texture must be given its data when created and allows no
            // CPU access afterwards; it has one slice and one mip level.
            return new Texture1DDescription()
            {
                ArraySize = 1,
                BindFlags = BindFlags.ShaderResource,
                CpuAccessFlags = CpuAccessFlags.None,
                Format = format,
                MipLevels = 1,
                OptionFlags = ResourceOptionFlags.None,
                Usage = ResourceUsage.Immutable,
                Width = width
            };
        }

        /// <summary>
        /// Used by the simple dynamic 1d texture SingleArray method
        /// </summary>
        public static Texture1DDescription Dynamic(
            int width,
            Format format)
        {
            // Dynamic usage paired with CPU write access lets the texture be rewritten from the
            // CPU by mapping it, while shaders still read it through the ShaderResource binding.
            return new Texture1DDescription()
            {
                ArraySize = 1,
                BindFlags = BindFlags.ShaderResource,
                CpuAccessFlags = CpuAccessFlags.Write,
                Format = format,
                MipLevels = 1,
                OptionFlags = ResourceOptionFlags.None,
                Usage = ResourceUsage.Dynamic,
                Width = width
            };
        }

        /// <summary>
        /// Used by the simple immutable 1d texture Array method
        /// </summary>
        public static Texture1DDescription ImmutableArray(
            int width,
            int arraySize,
            Format format)
        {
            // ArraySize sets the number of slices, each with one mip level and, being immutable,
            // each needing its own initial data. For example, arraySize 3 expects three data
            // entries.
            return new Texture1DDescription()
            {
                ArraySize = arraySize,
                BindFlags = BindFlags.ShaderResource,
                CpuAccessFlags = CpuAccessFlags.None,
                Format = format,
                MipLevels = 1,
                OptionFlags = ResourceOptionFlags.None,
                Usage = ResourceUsage.Immutable,
                Width = width
            };
        }
    }
}
