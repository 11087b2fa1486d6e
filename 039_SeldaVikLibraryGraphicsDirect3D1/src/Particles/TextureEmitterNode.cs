/*
 * A graph node that configures one TextureEmitter from a 2D texture and filter settings, then
 * returns it. Each call writes a transposed transform, a region of interest covering the whole
 * texture, a colour weight and a minimum/maximum reference pair into the emitter's filter data. It
 * then sets the emit count and picks an emit offset.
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
    public class TextureEmitterNode : IDisposable
    {
        TextureEmitter emitter;

        /// <summary>
        /// One generator per node, reused for every call's emit offset.
        /// </summary>
        Random r = new Random();

        public TextureEmitterNode(SeldaVik.Graphics.Direct3D11.Direct3D11GraphicsDevice graphicsDevice)
        {
            emitter = new TextureEmitter(graphicsDevice);
        }

        public void Dispose()
        {
            Utilities.SafeDispose(ref emitter);
        }

        [Metadata("flt.library.graphics.direct3d11.particles.emitters.texture", "TextureEmitter", "Particles", SubCategory = "Direct3D11", Author = "nodeauthor", Help = "", HeaderKey = "particleemitter")]
        [Operator(false)]
        public IParticleEmitter This(
        [Default(true)] bool enabled,
        [Default(32)] int maxEmitCount,
        Texture2dReadView texture,
        Matrix transform,
        [Default(new float[] { 1, 1, 1, 1 })] Color4 filterColorWeight,
        float minimumReferenceValue = 0.5f,
        float maxmimumReferenceValue = 1.0f,
        bool useCustomEmitOffset = false,
        int customEmitOffset = 0,
        int emitterID = 0)
        {

            emitter.Enabled = enabled;
            emitter.EmitterID = emitterID;
            emitter.cbFilterData.Transform = Matrix.Transpose(transform);
            emitter.cbFilterData.RegionOfInterest.X = 0;
            emitter.cbFilterData.RegionOfInterest.Y = 0;
            // When the texture is null, Z and W keep whatever an earlier call set, while X and Y
            // are still zeroed.
            if(texture!=null)
            {
                emitter.cbFilterData.RegionOfInterest.Z = texture.Size.Width;
                emitter.cbFilterData.RegionOfInterest.W = texture.Size.Height;
            }
           
            emitter.cbFilterData.ColorWeight = filterColorWeight;
            emitter.cbFilterData.MinimumRefValue = minimumReferenceValue;
            emitter.cbFilterData.MaximumRefValue = maxmimumReferenceValue;
            emitter.InputTexture = texture;
            emitter.MaxEmitCount = maxEmitCount;

            // Without a custom offset, Random.Next gives a new non-negative offset on every call,
            // so the offset changes each evaluation unless pinned with useCustomEmitOffset.
            if (useCustomEmitOffset)
            {
                emitter.Offset = customEmitOffset;
            }
            else
            {
                emitter.Offset = r.Next();
            }

            return emitter;
        }
    }
}
