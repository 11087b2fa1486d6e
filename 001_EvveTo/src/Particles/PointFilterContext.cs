/*
 * Binds a point filter buffer and its count buffer to an effect under the POINTFILTERBUFFER and
 * POINTFILTERCOUNTBUFFER semantics; the two attach methods can be called separately.
 */
using FeralTic.DX11;
using FeralTic.DX11.Resources;
using SharpDX.Direct3D11;
using SharpDX.DXGI;
namespace EvveTo.Particles
{
    public class PointFilterContext
    {
        private readonly DX11RawBuffer pointCountBuffer;
        private readonly ShaderResourceView pointFilterView;

        public PointFilterContext(ShaderResourceView pointFilterView, DX11RawBuffer pointCountBuffer)
        {
            this.pointFilterView = pointFilterView;
            this.pointCountBuffer = pointCountBuffer;
        }

        public void AttachCounter(EffectInstance effect)
        {
            // Binds the count buffer's shader view, not the buffer itself.
            effect.SetBySemantic("POINTFILTERCOUNTBUFFER", this.pointCountBuffer.ShaderView);
        }
        public void AttachPoints(EffectInstance effect)
        {
            effect.SetBySemantic("POINTFILTERBUFFER", this.pointFilterView);
        }
    }
}
