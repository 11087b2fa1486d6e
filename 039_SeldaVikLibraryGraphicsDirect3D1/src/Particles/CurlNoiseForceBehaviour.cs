/*
 * Exposes one GPU curl-noise particle force, created once with the graphics device and reused by
 * every call. This copies frequency, offset, strength, epsilon and the absolute flag onto that
 * instance and returns it, and Dispose frees it.
 */
using System;
using SeldaVik.Core;
using SeldaVik.Core.Attributes;
using SeldaVik.Core.Graphics;
using SeldaVik.Core.Maths;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Graphics.Direct3D11.Particles;
using SeldaVik.Graphics.Direct3D11.LayerRenderer;
using SeldaVik.Runtime;
using SeldaVik.Runtime.Attributes;

using SharpDX;

namespace SeldaVik.Library.Graphics.Direct3D11.Particles
{
    [ServiceImporter]
    public class CurlNoiseForceBehaviour : IDisposable
    {
        SeldaVik.Graphics.Direct3D11.Particles.NoiseForce behaviour;

        public CurlNoiseForceBehaviour(Direct3D11GraphicsDevice graphicsDevice)
        {
            behaviour = new SeldaVik.Graphics.Direct3D11.Particles.NoiseForce(graphicsDevice);
        }

        [Metadata("flt.library.graphics.direct3d11.particles.behaviours.curlnoiseforce", "CurlNoiseForce", "Particles.Behaviours", SubCategory = "Direct3D11", Author = "jdoe", Help = "", HeaderKey = "particles")]
        [Operator(false)]
        public IParticleBehaviour This(
            [Default(true)]
            bool enabled,
            [Default(new float[] { 1f, 1f, 1f })]
            Vector3 frequency,
            Vector3 offset,
            [Default(new float[] { 0.1f, 0.1f, 0.1f })]
            Vector3 force,
            float epsilon = 0.001f,
            bool absolute = false)
        {
            behaviour.Enabled = enabled;
            behaviour.Frequency = frequency;
            behaviour.Offset = offset;
            // The parameter named force is stored as Strength; its default is 0.1 on each axis.
            behaviour.Strength = force;
            // When omitted, the C# defaults give an epsilon of 0.001 and leave Absolute false.
            behaviour.Epsilon = epsilon;
            behaviour.Absolute = absolute;

            return behaviour;
        }

        public void Dispose()
        {
            // Disposes the behaviour directly, relying on the constructor having assigned it.
            behaviour.Dispose();
        }
    }
}
