/*
 * A graph node that forwards spline emission settings onto one SplineEmitter, created with the
 * device and disposed with the node. Each call writes the inputs into the emitter's Data fields
 * and returns the same emitter object. Nothing is kept between calls beyond what the last call
 * wrote.
 */
using System;

using SharpDX;

using SeldaVik.API;
using SeldaVik.Core;
using SeldaVik.Core.Attributes;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Runtime.Attributes;
using SeldaVik.Graphics.Direct3D11.Particles;
using Utilities = SeldaVik.Core.Utilities;

namespace SeldaVik.Library.Graphics.Direct3D11.Particles
{
    [ServiceImporter]
    public class SplineEmitterNode : IDisposable
    {
        SplineEmitter emitter;

        public SplineEmitterNode(SeldaVik.Graphics.Direct3D11.Direct3D11GraphicsDevice graphicsDevice)
        {
            emitter = new SplineEmitter(graphicsDevice);
        }

        public void Dispose()
        {
            Utilities.SafeDispose(ref emitter);
        }

        [Metadata("flt.library.graphics.direct3d11.particles.emitters.spline", "SplineEmitter", "Particles", SubCategory = "Direct3D11", Author = "nodeauthor", Help = "", HeaderKey = "particleemitter")]
        [Operator(false)]
        public IParticleEmitter This(
        [Default(true)] bool enabled,
        StructuredBufferReadView inputBuffer,
        int SplineCount,
        int ControlPointPerSpline,
        Matrix transform,
        [Default(new float[] { 1, 1, 1, 1 })] Color4 baseColor,
        [Default(new float[] { 1f, 1f, 1f })] Vector3 VelocityScale,
        [Default(32)] int EmitCount,
        int RandomOffset,
        float minUv,
        float maxUv,
        Texture2dReadView texture,
        int emitterID)
        {

            emitter.Enabled = enabled;
            // Assigns the input buffer as given. SplineCount and ControlPointPerSpline are written
            // separately below and are not checked against the buffer's size here.
            emitter.SplineBuffer = inputBuffer;
            emitter.Data.BaseColor = baseColor;
            emitter.Data.ControlPointPerSpline = ControlPointPerSpline;
            emitter.Data.EmitterID = emitterID;
            // The field inverseRangeUV holds the reciprocal of the difference: minUv 0.2 and
            // maxUv 0.6 give 2.5.
            emitter.Data.inverseRangeUV = 1.0f / (maxUv - minUv);
            // Equal minUv and maxUv make the float division above give infinity rather than throw
            // an exception.
            emitter.Data.minUV = minUv;
            emitter.Data.ParticleEmitterCount = EmitCount;
            emitter.Data.RandomOffset = RandomOffset;
            emitter.Data.SplineCount = SplineCount;
            // Stores the transform transposed, as most emitter nodes here do before storing a
            // matrix.
            emitter.Data.Transform = Matrix.Transpose(transform);
            emitter.Data.VelocityScale = VelocityScale;

            return emitter;
        }
    }
}
