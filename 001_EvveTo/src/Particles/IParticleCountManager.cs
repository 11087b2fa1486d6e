/*
 * Owns the emit-count buffer that collider shaders bind as cbEmitData, and the calls that reset
 * counts and dispatch compute work, 64 threads a group by default; disposable.
 */
using FeralTic.DX11;

namespace EvveTo.Particles
{
    public interface IParticleCountManager : System.IDisposable
    {
        SharpDX.Direct3D11.Buffer EmitDataBuffer { get; }

        void Reset(RenderContext context, uint maxParticles);

        void ResetCounter(RenderContext context);

        void ResetFrame(RenderContext context);

        void DispatchAll(RenderContext context, int groupSize = 64);

        void DispatchThisFrameEmit(RenderContext context, int groupSize = 64);
    }
}
