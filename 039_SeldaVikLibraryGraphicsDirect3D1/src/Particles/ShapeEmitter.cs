/*
 * Emits particles from a fixed set of random positions laid out as a box, a filled sphere or a
 * sphere surface. On the first call, and whenever maxElementCount or the shape changes,
 * maxElementCount positions are generated, reshaped and uploaded to an immutable structured
 * buffer. Later calls reuse that buffer. Each call then copies its inputs onto one
 * BufferPositionEmitter and returns that same object.
 */
using System;

using SharpDX;

using SeldaVik.API;
using SeldaVik.Core;
using SeldaVik.Core.Attributes;
using SeldaVik.Core.Collections;
using SeldaVik.Core.Maths.Generators;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Graphics.Direct3D11.Particles;
using SeldaVik.Runtime.Attributes;
using SeldaVik.Core.Graphics;

using Color4 = SharpDX.Color4;
using Vector2 = SharpDX.Vector2;
using Vector3 = SharpDX.Vector3;
using Vector4 = SharpDX.Vector4;
using Utilities = SeldaVik.Core.Utilities;

namespace SeldaVik.Library.Graphics.Direct3D11.Particles
{
    [ServiceImporter]
    public class ShapeEmitter : IDisposable
    {
        public enum ShapeType
        {
            Box,
            Sphere,
            SphereSurface
        }

        Direct3D11GraphicsDevice graphicsDevice;

        BufferPositionEmitter emitter;

        /// <summary>
        /// Holds the GPU copy of the generated positions and its read view. oldShapeType records
        /// the shape they were generated for, so a change of shape or element count forces
        /// regeneration.
        /// </summary>
        ImmutableStructuredBuffer emitBuffer;
        StructuredBufferReadView emitBufferReadView;
        ShapeType oldShapeType;

        public ShapeEmitter(Direct3D11GraphicsDevice graphicsDevice)
        {
            this.graphicsDevice = graphicsDevice;

            emitter = new BufferPositionEmitter(graphicsDevice);
        }

        public void Dispose()
        {
            Utilities.SafeDispose(ref emitter);
            Utilities.SafeDispose(ref emitBuffer);
            Utilities.SafeDispose(ref emitBufferReadView);
        }

        [Metadata("flt.library.graphics.direct3d11.particles.emitters.shapeemitter", "ShapeEmitter", "Particles", SubCategory = "Direct3D11", Author = "nodeauthor", Help = "", HeaderKey = "particleemitter")]
        [Operator(false)]
        public IParticleEmitter This(
            [Order(2)] Matrix emitterTransform,
            bool enabled = true,
            ShapeType shapeType = ShapeType.Box,
            EmitterRate rate = EmitterRate.PerSecond,
            int emitCount = 1024,
            int emitOffset = 0,
            StructuredBufferReadView emitColorBuffer = null,
            StructuredBufferReadView emitVelocityReadView = null,
            int maxElementCount = 65536)
        {

            if (emitBuffer != null)
            {
                // Checks the cached element count through the view's ElementCount. Because the
                // buffer is immutable, a change discards the buffer and view and regenerates the
                // positions.
                if (emitBufferReadView.ElementCount != maxElementCount || oldShapeType != shapeType)
                {
                    Utilities.SafeDispose(ref emitBuffer);
                    Utilities.SafeDispose(ref emitBufferReadView);
                }
            }

            if (emitBuffer == null)
            {
                oldShapeType = shapeType;

                var positions = RandomGenerator.GenerateVector3(maxElementCount, 0, 1f);

                if (oldShapeType == ShapeType.Sphere)
                {
                    var r = new Random();
                    for(int i=0;i< positions.Length;i++)
                    {
                        // Pulls points farther than 0.5 from the origin inside along their own
                        // direction, to a random radius below 0.5; closer points stay. Example:
                        // (0.6, 0, 0) has length 0.6, and with a random draw of 0.4 it becomes
                        // (0.2, 0, 0).
                        if (positions[i].Length() > 0.5f)
                        {
                            positions[i] = Vector3.Normalize(positions[i]) * 0.5f * (float)r.NextDouble();
                        }    
                    }
                }
                else if (oldShapeType == ShapeType.SphereSurface)
                {
                    for (int i = 0; i < positions.Length; i++)
                    {
                        // Scales every point to length 1, so the surface has radius 1, not the 0.5
                        // bound of the filled sphere.
                        positions[i] = Vector3.Normalize(positions[i]);
                    }
                }

                emitBuffer = graphicsDevice.ResourceFactory.CreateImmutableStructuredBuffer(positions);
                emitBufferReadView = emitBuffer.AcquireReadView();
            }

            // Copies these inputs every call, so colour and velocity buffers, counts, offset, rate
            // and transform can change without regenerating; only the positions are cached.
            emitter.Enabled = enabled;
            emitter.EmitPositionBuffer = emitBufferReadView;
            emitter.EmitColorBuffer = emitColorBuffer;
            emitter.EmitOffset = emitOffset;
            emitter.EmitCount = emitCount;
            emitter.EmitterTransform = emitterTransform;
            emitter.EmitVelocityBuffer = emitVelocityReadView;
            emitter.Rate = rate;
            
            return emitter;
        }
    }
}
