/*
 * Exposes one GPU gravity-field particle force created once with the graphics device. This writes
 * enabled, position, mass and strength onto that single instance and returns it, and Dispose frees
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

namespace SeldaVik.Library.Graphics.Direct3D11.Particles
{
    [ServiceImporter]
    public class GravityFieldForceBehaviour : IDisposable
    {
        SeldaVik.Graphics.Direct3D11.Particles.GravityFieldForce behaviour;

        public GravityFieldForceBehaviour(Direct3D11GraphicsDevice graphicsDevice)
        {
            behaviour = new SeldaVik.Graphics.Direct3D11.Particles.GravityFieldForce(graphicsDevice);
        }

        [Metadata("flt.library.graphics.direct3d11.particles.behaviours.gravityfieldforce", "GravityField", "Particles.Behaviours", SubCategory = "Direct3D11", Author = "jdoe", Help = "", HeaderKey = "particles")]
        [Operator(false)]
        public IParticleBehaviour This(
            [Default(true)]
            bool enabled,

            [ViewportTool(ViewportToolType.Translate)]
            Vector3 position,

            float mass = 1.0f,

            float strength = 1.0f)

        {
            behaviour.Enabled = enabled;
            // Position carries a translate viewport tool, so it can be moved interactively as a
            // point in space; it is copied without change.
            behaviour.Position = position;
            // Mass and strength both default to 1 through C# optional parameters and are stored as
            // given.
            behaviour.Mass = mass;
            behaviour.Strength = strength;

            return behaviour;
        }

        public void Dispose()
        {
            behaviour.Dispose();
        }
    }
}
