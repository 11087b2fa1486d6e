/*
 * Turns one EmitterID selector, built from the graphics device when the node is constructed, into
 * a node. Its This method sets the enabled flag, comparison mode and reference emitter ID and
 * returns the same instance each time. Settings from the latest call replace earlier ones, and
 * Dispose releases the selector.
 */
using System;

using SeldaVik.Core.Attributes;
using SeldaVik.Runtime.Attributes;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Graphics.Direct3D11.Particles;

namespace SeldaVik.Library.Graphics.Direct3D11.Particles
{
    [ServiceImporter]
    public class EmitterIDSelectorNode : IDisposable
    {
        /// <summary>
        /// A single instance shared by every This call and released only in Dispose.
        /// </summary>
        private EmitterID selector;

        public EmitterIDSelectorNode(Direct3D11GraphicsDevice graphicsDevice)
        {
            selector = new EmitterID(graphicsDevice);
        }

        [Metadata("flt.library.graphics.direct3d11.particles.selectors.emitterid",
            "EmitterID",
            "Particles.Selectors",
            SubCategory = "Direct3D11",
            Author = "jdoe",
            Help = "",
            HeaderKey = "particleselector")]
        [Operator(false)]
        public IParticleSelector This(
            [Default(true)]bool enabled,
            EmitterID.CompareMode compareMode,
            int referenceValue = 0)
        {
            selector.Enabled = enabled;
            selector.Mode = compareMode;
            selector.ReferenceValue = referenceValue;

            return selector;
        }

        public void Dispose()
        {
            selector.Dispose();
        }
    }
}
