/*
 * Fixed binding slot numbers that compositing effects use for the mask texture, the mask sampler,
 * dry/wet and texture size.
 */
namespace SeldaVik.Graphics.Direct3D11.Compositing
{
    public static class EffectSlots
    {
        public const int MaskTextureSlot = 32;
        public const int DryWetBufferSlot = 10;
        public const int TextureSizeBufferSlot = 9;
        public const int MaskSamplerSlot = 1;
    }
}
