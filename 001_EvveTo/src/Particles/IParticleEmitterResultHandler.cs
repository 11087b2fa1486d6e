/*
 * Takes an emitter's outcome in four forms: it did not run, a static element count, a UAV, or a
 * buffer with an offset.
 */
using FeralTic.DX11;
using SharpDX.Direct3D11;

namespace EvveTo.Particles
{
    public interface IParticleEmitterResultHandler
    {
        void HandleDidNotRun(RenderContext context);

        void HandleStaticResult(RenderContext context, uint elementCount);

        void HandleUavResult(RenderContext context, UnorderedAccessView uav);

        void HandleBuffer(RenderContext context, SharpDX.Direct3D11.Buffer buffer, int offset);
    }
}
