/*
 * Wraps two particle initializers, position jitter and size jitter, as operator nodes. Each
 * wrapper creates its behaviour once from the Direct3D11 device. This copies enabled, amount and
 * seed onto that one instance and returns it, and Dispose releases it. The size variant also
 * forwards a structured buffer view along with its scalar amount.
 */
using SeldaVik.Core.Attributes;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Graphics.Direct3D11.Particles;
using SeldaVik.Runtime.Attributes;
using SharpDX;
using System;

namespace SeldaVik.Library.Graphics.Direct3D11.Particles
{
    [ServiceImporter]
    public class PositionJitterBehaviour : IDisposable
    {
        /// <summary>
        /// Single instance shared by every This call; Dispose calls its Dispose directly.
        /// </summary>
        private PositionJitter behaviour;

        public PositionJitterBehaviour(Direct3D11GraphicsDevice graphicsDevice)
        {
            this.behaviour = new PositionJitter(graphicsDevice);
        }
        /// <summary>
        /// Amount is a Vector3 defaulting to {1, 1, 1}, one value per component, while seed has no
        /// Default attribute and is stored as passed.
        /// </summary>
        [Metadata(
            "flt.library.graphics.direct3d11.particles.behaviours.positionjitter",
            "JitterPosition",
            "Particles.Initializers",
            SubCategory = "Direct3D11",
            Author = "daldetro",
            Help = "",
            HeaderKey = "particles")]
        [Operator(false)]
        public IParticleBehaviour This(
                                       [Default(true)] bool enabled,
                                       [Default(new float[] { 1f, 1f, 1f })] Vector3 amount,
                                       int seed)
        {
            this.behaviour.Enabled = enabled;
            this.behaviour.Amount = amount;
            this.behaviour.Seed = seed;
            return this.behaviour;
        }
        public void Dispose()
        {
            this.behaviour.Dispose();
        }
    }

    [ServiceImporter]
    public class SizeJitterBehaviour : IDisposable
    {
        /// <summary>
        /// Held for the wrapper's lifetime and returned unchanged in identity on each call.
        /// </summary>
        private SizeJitter behaviour;
        public SizeJitterBehaviour(Direct3D11GraphicsDevice graphicsDevice)
        {
            this.behaviour = new SizeJitter(graphicsDevice);
        }

        /// <summary>
        /// Here amount is a single float defaulting to 1, and a structured buffer view for custom
        /// sizes is accepted as well.
        /// </summary>
        [Metadata(
           "flt.library.graphics.direct3d11.particles.behaviours.sizejitter",
           "JitterSize",
           "Particles.Initializers",
           SubCategory = "Direct3D11",
           Author = "daldetro",
           Help = "",
           HeaderKey = "particles")]
        [Operator(false)]
        public IParticleBehaviour This(
                                      [Default(true)] bool enabled,
                                      StructuredBufferReadView customSizeView,
                                      [Default(1f)] float amount,
                                      int seed)
        {

            this.behaviour.Enabled = enabled;
            this.behaviour.Amount = amount;
            this.behaviour.Seed = seed;
            // The buffer view is assigned last, after the scalar settings, and is passed through
            // without any check.
            this.behaviour.CustomBufferView = customSizeView;
            return this.behaviour;
        }

        public void Dispose()
        {
            this.behaviour.Dispose();
        }
    }
}
