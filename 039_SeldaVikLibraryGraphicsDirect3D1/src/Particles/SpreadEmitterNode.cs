/*
 * A graph node that passes spreads of positions, velocities and colours to one SpreadEmitter and
 * returns that same emitter on each call. The emitter is created with the device and disposed with
 * the node.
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
    public class SpreadEmitterNode : IDisposable
    {
        SpreadEmitter emitter;

        public SpreadEmitterNode(SeldaVik.Graphics.Direct3D11.Direct3D11GraphicsDevice graphicsDevice)
        {
            emitter = new SpreadEmitter(graphicsDevice);
        }
       
        [Metadata("flt.library.graphics.direct3d11.particles.emitters.spread", "SpreadEmitter", "Particles", SubCategory = "Direct3D11", Author = "nodeauthor", Help = "", HeaderKey = "particleemitter")]
        [Operator(false)]
        public IParticleEmitter This(
        [Default(true)] bool enabled, 
        SeldaVik.Core.Collections.Spread<Vector3> position,
        SeldaVik.Core.Collections.Spread<Vector3> velocity,
        [Default(new float[]{ 1f, 1f, 1f, 1f})] SeldaVik.Core.Collections.Spread<Color4> color)
        {

            // Assigns the spreads as given, with no length checks here. The colour input defaults
            // to a single entry with all four channels at 1.
            emitter.Enabled = enabled;
            emitter.Position = position;
            emitter.Velocity = velocity;
            emitter.Color = color;

            return emitter;
        }

        public void Dispose()
        {
            Utilities.SafeDispose(ref emitter);
        }
    }
}
