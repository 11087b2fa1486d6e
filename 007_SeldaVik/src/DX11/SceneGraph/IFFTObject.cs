/*
 * Exposes an FFT resource and updates it on a render context.
 */
using FeralTic.DX11;
using FeralTic.DX11.Resources;

namespace SeldaVik.DX11.SceneGraph
{
    public interface IFFTObject
    {
        Core.DX11.Resources.FFTResource FFT { get; }

        void Update(RenderContext context);
    }
}
