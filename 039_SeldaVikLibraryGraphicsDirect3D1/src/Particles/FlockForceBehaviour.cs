/*
 * Exposes one GPU flocking particle behaviour built once with the graphics device. Each call of
 * This stores the target buffer and replaces the behaviour's whole parameter block with a freshly
 * built data struct, then returns the same instance. Because the block is rebuilt, no value from
 * an earlier call lingers. Dispose releases the behaviour.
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
using Utilities = SeldaVik.Core.Utilities;

namespace SeldaVik.Library.Graphics.Direct3D11.Particles
{
    [ServiceImporter]
    public class FlockForceBehaviour : IDisposable
    {
        SeldaVik.Graphics.Direct3D11.Particles.Flock behaviour;

        public FlockForceBehaviour(Direct3D11GraphicsDevice graphicsDevice)
        {
            behaviour = new SeldaVik.Graphics.Direct3D11.Particles.Flock(graphicsDevice);
        }

        public void Dispose()
        {
            Utilities.SafeDispose(ref behaviour);
        }

        [Metadata("flt.library.graphics.direct3d11.particles.behaviours.floack", "Flock", "Particles.Behaviours", SubCategory = "Direct3D11", Author = "jdoe", Help = "", HeaderKey = "particles")]
        [Operator(false)]
        public IParticleBehaviour This(
            [Default(true)]
            bool enabled,
            [Default(1f)]
            float cohesionStrength,
            [Default(1f)]
            float alignmentStrength,
            [Default(1f)]
            float separationStrength,
            [Default(1f)]  
            float cohesionDistance,
            [Default(1f)]
            float alignmentDistance,
            [Default(1f)]
            float separationDistance,
            bool useTarget,
            StructuredBufferReadView targetBuffer,
            [Default(1f)]
            float targetWeight)
        {
            behaviour.Enabled = enabled;

            // The target buffer reference is handed over even when targeting is off, and it may be
            // null.
            behaviour.targetBuffer = targetBuffer;

            // The count and flag are derived from the buffer. With useTarget true but targetBuffer
            // null, targetBufferCount is 0 and useTargetBuffer is false. With a 64-element buffer
            // and useTarget false, the count is 64 but the flag stays false.
            behaviour.bufferData = new SeldaVik.Graphics.Direct3D11.Particles.Flock.data()
            {
                CohesionStrength = cohesionStrength,
                AlignStrength = alignmentStrength,
                SeparationStrength = separationStrength,
                CohesionDistance = cohesionDistance,
                AlignmentDistance = alignmentDistance,
                SeparationDistance = separationDistance,
                targetBufferCount = (uint)(targetBuffer != null ? targetBuffer.ElementCount : 0),
                useTargetBuffer = targetBuffer != null && useTarget,
                targetWeight = targetWeight
            };

            return behaviour;
        }
    }
}
