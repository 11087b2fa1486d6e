/*
 * Plain settings record for a compositing effect: its name, an optional default constant buffer
 * and its size, mask use and a default sampler preset.
 */
using SeldaVik.Core.Graphics;

namespace SeldaVik.Graphics.Direct3D11.Compositing
{
    public struct CompositinEffectDescription
    {
        public string Name;
        public bool EnableDefaultConstantBuffer;
        public int DefaultConstantBufferSize;
        public bool EnableMask;
        public bool EnableDefaultSampler;
        public SamplerStatePreset DefaultSamplerPreset;
    }
}
