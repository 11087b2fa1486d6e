/*
 * Exposes a Direct3D sampler state held by an object.
 */
namespace SeldaVik.DX11.Interfaces
{
    using SharpDX.Direct3D11;

    public interface ISamplerStateObject
    {
        SamplerState SamplerState { get; }
    }
}
