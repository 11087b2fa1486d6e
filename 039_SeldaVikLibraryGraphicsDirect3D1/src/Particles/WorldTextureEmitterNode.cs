/*
 * A graph node that configures one WorldTextureEmitter and returns it. It takes a world texture, a
 * filter texture and a colour texture, along with bounds, a camera transform and a mask
 * comparison. Unlike the other emitter nodes, it returns the concrete emitter type rather than
 * IParticleEmitter. Each call rewrites the filter data and picks an emit offset the same way as
 * the texture and volume emitter nodes.
 */
using System;

using SharpDX;

using SeldaVik.API;
using SeldaVik.Core;
using SeldaVik.Core.Attributes;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Runtime.Attributes;
using SeldaVik.Graphics.Direct3D11.Particles;
using static SeldaVik.Graphics.Direct3D11.Particles.DepthEmitterShaders;
using Utilities = SeldaVik.Core.Utilities;

namespace SeldaVik.Library.Graphics.Direct3D11.Particles
{
    [ServiceImporter]
    public class WorldTextureEmitterNode : IDisposable
    {
        WorldTextureEmitter emitter;

        /// <summary>
        /// One generator per node, reused for every call's emit offset.
        /// </summary>
        Random r = new Random();

        public WorldTextureEmitterNode(SeldaVik.Graphics.Direct3D11.Direct3D11GraphicsDevice graphicsDevice)
        {
            emitter = new WorldTextureEmitter(graphicsDevice);
        }

        public void Dispose()
        {
            Utilities.SafeDispose(ref emitter);
        }

        [Metadata("flt.library.graphics.direct3d11.particles.emitters.worldtexture", "WorldMapEmitter", "Particles", SubCategory = "Direct3D11", Author = "nodeauthor", Help = "", HeaderKey = "particleemitter")]
        [Operator(false)]
        public WorldTextureEmitter This(
        [Default(true)] bool enabled,
        [Default(32)] int maxEmitCount,
        [Default(1f)] float emitCoverage,
        Texture2dReadView worldTexture,
        Texture2dReadView filterTexture,
        Texture2dReadView colorTexture,
        Matrix transform,
        Matrix cameraTransform,
        [Default(new float[] { -10,-10, 0.0001f })] Vector3 minimumBounds,
        [Default(new float[] { 10, 10, 10 })] Vector3 maximumBounds,
        int filterReference = 0,
        MaskComparer filterComparison = MaskComparer.Equals,
        bool useCustomEmitOffset = false,
        int customEmitOffset = 0,
        int emitterID = 0)
        {

            emitter.Enabled = enabled;
            emitter.EmitterID = emitterID;
            emitter.Comparer = filterComparison;
            emitter.EmitCoverage = emitCoverage;

            emitter.cbFilterData.Transform = Matrix.Transpose(transform);
            emitter.cbFilterData.RegionOfInterest.X = 0;
            emitter.cbFilterData.RegionOfInterest.Y = 0;
            // Sizes the region to the whole world texture; with a null world texture, Z and W keep
            // their previous values.
            if (worldTexture != null)
            {
                emitter.cbFilterData.RegionOfInterest.Z = worldTexture.Size.Width;
                emitter.cbFilterData.RegionOfInterest.W = worldTexture.Size.Height;
            }
           
            // Fixes the filter colour to white on every call; no input sets it.
            emitter.cbFilterData.Color = Color.White;
            emitter.cbFilterData.MinimumBounds = minimumBounds;
            emitter.cbFilterData.MaximumBounds = maximumBounds;
            // Casts the int reference to uint; in an unchecked context a negative value wraps, so
            // -1 becomes 4294967295.
            emitter.cbFilterData.referenceValue = (uint)filterReference;

            // Transposes the camera matrix before storing it, like the emitter transform above.
            emitter.cbFilterData.CameraTransform = Matrix.Transpose(cameraTransform);

            emitter.WorldTexture = worldTexture;
            emitter.ColorTexture = colorTexture;
            emitter.FilterTexture = filterTexture;
            emitter.MaxEmitCount = maxEmitCount;

            // Without a custom offset, each call draws a fresh non-negative offset from the node's
            // Random.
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
