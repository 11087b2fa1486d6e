/*
 * Reads the particle system's emit data through the GPU context and splits it into four integer
 * outputs: the emitted count and offset, and this frame's count and start offset. All four outputs
 * are zero when no particle system is given.
 */
using SeldaVik.Core;
using SeldaVik.Core.Attributes;
using SeldaVik.Core.Graphics;
using SeldaVik.Core.Maths;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Graphics.Direct3D11.LayerRenderer;
using SeldaVik.Runtime;
using SeldaVik.Runtime.Attributes;
using SeldaVik.Graphics.Direct3D11.Particles;
using SharpDX;

namespace SeldaVik.Library.Graphics.Direct3D11.Particles
{
    [ServiceImporter]
    public class ReadEmitInfo
    {
        Direct3D11GraphicsDevice graphicsDevice;
        public ReadEmitInfo(Direct3D11GraphicsDevice graphicsDevice)
        {
            this.graphicsDevice = graphicsDevice;
        }

        [Metadata("flt.library.graphics.direct3d11.particles.emitinfo", "EmitInfo", "Particles", SubCategory = "Direct3D11", Author = "jdoe", Help = "")]
        [Operator(false)]
        public void This(
            ParticleReader particleSystem,
            out int emitCount,
            out int emitOffset,

            out int thisFrameCount,
            out int thisFrameOffset)

        {
            if(particleSystem == null)
            {
                emitCount = 0;
                emitOffset = 0;
                thisFrameCount = 0;
                thisFrameOffset = 0;
                return;
            }    
            // Emit data is fetched fresh through the device's graphics context on every call;
            // nothing is cached between calls.
            var data = particleSystem.GetEmitData(graphicsDevice.GraphicsContext);

            emitOffset = (int)data.EmitOffset;
            emitCount = (int)data.EmitCount;
            // ThisFrameStartOffset maps to thisFrameOffset; the other fields map by matching
            // names.
            thisFrameCount = (int)data.ThisFrameCount;
            thisFrameOffset = (int)data.ThisFrameStartOffset;
        }
    }
}
