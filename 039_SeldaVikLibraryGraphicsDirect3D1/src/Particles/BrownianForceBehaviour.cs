/*
 * Exposes one GPU Brownian force particle behaviour, built once against the graphics device when
 * the service is constructed. Each call of This writes the enabled flag and strength onto that
 * same object and returns it, so every evaluation hands back one shared instance. Dispose releases
 * it.
 */
using System;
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
using Utilities = SeldaVik.Core.Utilities;

namespace SeldaVik.Library.Graphics.Direct3D11.Particles
{
    [ServiceImporter]
    public class BrownianForceBehaviour : IDisposable
    {
        SeldaVik.Graphics.Direct3D11.Particles.BrownianForce behaviour;

        public BrownianForceBehaviour(Direct3D11GraphicsDevice graphicsDevice)
        {
            behaviour = new SeldaVik.Graphics.Direct3D11.Particles.BrownianForce(graphicsDevice);
        }

        [Metadata("flt.library.graphics.direct3d11.particles.behaviours.brownianforce", "BrownianForce", "Particles.Behaviours", SubCategory = "Direct3D11", Author = "jdoe", Help = "", HeaderKey = "particles")]
        [Operator(false)]
        public IParticleBehaviour This(
            [Default(true)]
            bool enabled,
            [Default(new float[] { 0.1f, 0.1f, 0.1f })]
            Vector3 strength)
        {
            behaviour.Enabled = enabled;
            // Strength is a per-axis Vector3, so the default of 0.1 on each axis applies equal
            // strength along X, Y and Z.
            behaviour.Strength = strength;

            return behaviour;
        }    

        public void Dispose()
        {
            Utilities.SafeDispose(ref behaviour);
        }
    }
}
