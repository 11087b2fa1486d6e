/*
 * Exposes one GPU force-origin particle behaviour, created once with the graphics device. This
 * sets the enabled flag and amount on that instance and returns it, so every call shares one
 * object until Dispose frees it.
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
    public class ForceOriginBehaviour : IDisposable
    {
        SeldaVik.Graphics.Direct3D11.Particles.ForceOrigin behaviour;

        public ForceOriginBehaviour(Direct3D11GraphicsDevice graphicsDevice)
        {
            behaviour = new SeldaVik.Graphics.Direct3D11.Particles.ForceOrigin(graphicsDevice);
        }

        public void Dispose()
        {
            behaviour.Dispose();
        }

        [Metadata("flt.library.graphics.direct3d11.particles.behaviours.forceorigin", "ForceOrigin", "Particles.Behaviours", SubCategory = "Direct3D11", Author = "jdoe", Help = "", HeaderKey = "particles")]
        [Operator(false)]
        public IParticleBehaviour This(
            [Default(true)]
            bool enabled,
            float amount)
        {
            behaviour.Enabled = enabled;
            // Amount has neither a Default attribute nor a C# default, so the caller must pass it;
            // the value is stored unchanged.
            behaviour.Amount = amount;

            return behaviour;
        }
    }
}
