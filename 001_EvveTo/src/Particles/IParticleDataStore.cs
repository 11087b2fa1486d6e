/*
 * Looks up per-attribute particle buffers as shader, unordered or raw resources, and reports which
 * attributes exist.
 */
using FeralTic.DX11;
using SharpDX.Direct3D11;

namespace EvveTo.Particles
{
    public interface IParticleDataStore
    {
        bool HasAttribute(ParticleAttribute attribute);

        ShaderResourceView GetShaderView(ParticleAttribute attribute);

        UnorderedAccessView GetUnorderedView(ParticleAttribute attribute);

        IDxUnorderedResource GetBuffer(ParticleAttribute attribute);
    }
}
