/*
 * A graph node that configures one VolumeEmitter and returns it. The inputs are a 3D input volume,
 * an optional colour volume, and a comparison against a reference value with a tolerance. The
 * transposed transform, colour, reference and tolerance go into the emitter's filter data. The
 * volumes, comparer, emit count and emitAll flag are set on the emitter itself.
 */
using System;

using SharpDX;

using SeldaVik.API;
using SeldaVik.Core;
using SeldaVik.Core.Attributes;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Runtime.Attributes;
using SeldaVik.Graphics.Direct3D11.Particles;

using static SeldaVik.Graphics.Direct3D11.Particles.VolumeEmitterShaders;
using Utilities = SeldaVik.Core.Utilities;

namespace SeldaVik.Library.Graphics.Direct3D11.Particles
{
    [ServiceImporter]
    public class VolumeEmitterNode : IDisposable
    {
        VolumeEmitter emitter;

        /// <summary>
        /// One generator per node, reused for every call's emit offset.
        /// </summary>
        Random r = new Random();

        public VolumeEmitterNode(SeldaVik.Graphics.Direct3D11.Direct3D11GraphicsDevice graphicsDevice)
        {
            emitter = new VolumeEmitter(graphicsDevice);
        }

        [Metadata("flt.library.graphics.direct3d11.particles.emitters.volume", "VolumeEmitter", "Particles", SubCategory = "Direct3D11", Author = "nodeauthor", Help = "", HeaderKey = "particleemitter")]
        [Operator(false)]
        public IParticleEmitter This(
        [Default(true)] bool enabled,
        bool emitAll,
        [Default(32)] int maxEmitCount,
        Texture3dReadView inputVolume,
        Texture3dReadView colorVolume,
        Matrix transform,
        [Default(new float[] { 1, 1, 1, 1 })] Color4 color,
        Comparer mode = Comparer.Inside,
        float referenceValue = 0f,
        float tolerance = 0.0001f,
        bool useCustomEmitOffset = false,
        int customEmitOffset = 0,
        int emitterID = 0)
        {

            emitter.Enabled = enabled;
            emitter.EmitterID = emitterID;
            // Transposes the transform before storing it, as the texture and world texture nodes
            // do.
            emitter.cbFilterData.Transform = Matrix.Transpose(transform);
            emitter.cbFilterData.Color = color;
            emitter.cbFilterData.ReferenceValue = referenceValue;
            emitter.cbFilterData.Tolerance = tolerance;
            emitter.InputTexture = inputVolume;
            emitter.ColorTexture = colorVolume;
            emitter.MaxEmitCount = maxEmitCount;
            emitter.Comparer = mode;
            emitter.EmitAll = emitAll;

            // Unless a custom offset is requested, each call draws a fresh non-negative offset
            // from the node's Random.
            if (useCustomEmitOffset)
            {
                emitter.Offset = customEmitOffset;
            }
            else
            {
                emitter.Offset = r.Next();
            }

            return emitter;
        }

        public void Dispose()
        {
            Utilities.SafeDispose(ref emitter);
        }
    }
}
