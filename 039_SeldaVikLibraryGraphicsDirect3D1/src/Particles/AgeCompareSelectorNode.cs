/*
 * Wraps a single AgeCompare particle selector, built once from the graphics device in the
 * constructor, as a node. Its This method copies the enabled flag, comparison mode and reference
 * age onto that same instance and hands it back as an IParticleSelector. Each call reconfigures
 * and returns the shared object, and Dispose releases it.
 */
using System;

using SeldaVik.Core.Attributes;
using SeldaVik.Runtime.Attributes;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Graphics.Direct3D11.Particles;

namespace SeldaVik.Library.Graphics.Direct3D11.Particles
{
    [ServiceImporter]
    public class AgeCompareSelectorNode : IDisposable
    {
        /// <summary>
        /// Created once and never replaced, so the value This returns is the same object on every
        /// call.
        /// </summary>
        private AgeCompare selector;

        public AgeCompareSelectorNode(Direct3D11GraphicsDevice graphicsDevice)
        {
            selector = new AgeCompare(graphicsDevice);
        }

        [Metadata("flt.library.graphics.direct3d11.particles.selectors.agecompare",
            "AgeCompare",
            "Particles.Selectors",
            SubCategory = "Direct3D11",
            Author = "jdoe",
            Help = "",
            HeaderKey = "particleselector")]
        [Operator(false)]
        public IParticleSelector This(
            [Default(true)]bool enabled,
            AgeCompare.CompareMode compareMode,
            float referenceValue = 1.0f)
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
