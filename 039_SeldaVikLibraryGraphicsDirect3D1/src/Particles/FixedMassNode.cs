/*
 * Wraps one FixedMass selector, created from the graphics device in the constructor, as a node
 * with only an enabled switch. This sets that flag on the same instance and returns it as an
 * IParticleSelector, and Dispose releases it.
 */
using System;

using SeldaVik.Core.Attributes;
using SeldaVik.Runtime.Attributes;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Graphics.Direct3D11.Particles;

namespace SeldaVik.Library.Graphics.Direct3D11.Particles
{
    [ServiceImporter]
    public class FixedMassNode : IDisposable
    {
        private FixedMass selector;

        public FixedMassNode(Direct3D11GraphicsDevice graphicsDevice)
        {
            selector = new FixedMass(graphicsDevice);
        }

        [Metadata("flt.library.graphics.direct3d11.particles.selectors.fixedmass",
            "FixedMass",
            "Particles.Selectors",
            SubCategory = "Direct3D11",
            Author = "jdoe",
            Help = "",
            HeaderKey = "particleselector")]
        [Operator(false)]
        public IParticleSelector This([Default(true)]bool enabled)
        {
            // No other setting is exposed, so this flag is the only state a call can change on the
            // shared selector.
            selector.Enabled = enabled;

            return selector;
        }

        public void Dispose()
        {
            selector.Dispose();
        }
    }
}
