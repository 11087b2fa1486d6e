/*
 * Exposes one GPU constant-force particle behaviour created once with the graphics device. This
 * copies the enabled flag and force onto that same object and returns it, so all evaluations share
 * one instance until Dispose frees it.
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
    public class ConstantForceBehaviour : IDisposable
    {
        /// <summary>
        /// Created in the constructor and never replaced; This only changes its properties.
        /// </summary>
        SeldaVik.Graphics.Direct3D11.Particles.ConstantForce behaviour;
        public ConstantForceBehaviour(Direct3D11GraphicsDevice graphicsDevice)
        {
            behaviour = new SeldaVik.Graphics.Direct3D11.Particles.ConstantForce(graphicsDevice);
        }

        [Metadata("flt.library.graphics.direct3d11.particles.behaviours.constantforce", "ConstantForce", "Particles.Behaviours", SubCategory = "Direct3D11", Author = "jdoe", Help = "", HeaderKey = "particles")]
        [Operator(false)]
        public IParticleBehaviour This(
            [Default(true)]
            bool enabled,
            [Default(new float[] { 0f, -0.098f, 0f })]
            Vector3 force)
        {
            behaviour.Enabled = enabled;
            // The force vector is stored as PositionForce; the default (0, -0.098, 0) acts only
            // along negative Y and leaves X and Z untouched.
            behaviour.PositionForce = force;

            return behaviour;
        }

        public void Dispose()
        {
            Utilities.SafeDispose(ref behaviour);
        }
    }
}
