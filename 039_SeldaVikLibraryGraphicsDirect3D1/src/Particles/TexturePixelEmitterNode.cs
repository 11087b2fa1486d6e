/*
 * A graph node that hands a transform, a texture and an emitter ID to one TexturePixelEmitter and
 * returns it on each call. The emitter is built with the device and disposed with the node.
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
    public class TexturePixelEmitterNode : IDisposable
    {
        TexturePixelEmitter emitter;

        public TexturePixelEmitterNode(SeldaVik.Graphics.Direct3D11.Direct3D11GraphicsDevice graphicsDevice)
        {
            emitter = new TexturePixelEmitter(graphicsDevice);
        }

        public void Dispose()
        {
            Utilities.SafeDispose(ref emitter);
        }

        [Metadata("flt.library.graphics.direct3d11.particles.emitters.pixeltexture", "PixelTextureEmitter", "Particles", SubCategory = "Direct3D11", Author = "nodeauthor", Help = "", HeaderKey = "particleemitter")]
        [Operator(false)]
        public IParticleEmitter This(
        [Default(true)] bool enabled,
        Matrix transform,
        Texture2dReadView texture,
        int emitterID)
        {
            emitter.Enabled = enabled;
            // Stores the matrix as given, whereas the other emitter nodes transpose theirs first.
            emitter.Transform = transform;
            emitter.InputTexture = texture;
            emitter.EmitterID = emitterID;
            return emitter;
        }
    }
}
