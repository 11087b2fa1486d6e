/*
 * Records particle positions frame by frame into one large GPU buffer and plays them back. While
 * the particle system's own frame index is below frameCount, each call copies the current emitted
 * positions into the next free region and keeps a read view over it. The frameIndex input then
 * selects which stored frame to return. A reset, or the system restarting at frame 0, drops the
 * views and rewinds the write offset.
 */
using System;
using System.Collections.Generic;
using SeldaVik.Core;
using SeldaVik.Core.Attributes;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Graphics.Direct3D11.Particles;
using SeldaVik.Runtime;
using SeldaVik.Runtime.Attributes;
using SharpDX;
using Utilities = SeldaVik.Core.Utilities;

namespace SeldaVik.Library.Graphics.Direct3D11.Particles
{
    [ServiceImporter]
    public class ParticleRecorder : IDisposable
    {
        Direct3D11GraphicsDevice graphicsDevice;
        WriteableStructuredBuffer structuredBuffer;
        List<StructuredBufferReadView> readViews = new List<StructuredBufferReadView>();
        /// <summary>
        /// Element index of the first free slot in the buffer; it advances by each recorded frame's
        /// emit count.
        /// </summary>
        int currentOffset;
        /// <summary>
        /// Size captured when the buffer is created; a changed maxBufferElementCount takes effect
        /// only after a reset disposes the buffer.
        /// </summary>
        int bufferElementCount;

        /// <summary>
        /// Bytes per recorded position (12), used to turn element offsets into byte offsets, e.g.
        /// offset 100 becomes byte 1200.
        /// </summary>
        const int positionSize = sizeof(float) * 3;

        public ParticleRecorder(Direct3D11GraphicsDevice graphicsDevice)
        {
            this.graphicsDevice = graphicsDevice;
        }

        public void Dispose()
        {
            Utilities.SafeDispose(ref structuredBuffer);

            Utilities.SafeDisposeAll(readViews);
            readViews.Clear();
        }

        [Metadata("flt.library.graphics.direct3d11.particles.record", "Record", "Particles", SubCategory = "Direct3D11", Author = "jdoe", Help = "")]
        [Operator(false)]
        public StructuredBufferReadView This(
            ParticleReader particleSystem,
            out int recordedCount,
            int frameIndex,
            [BoolBehaviour(BoolBehaviour.Bang)]
            bool reset,
            int frameCount = 128,
            int maxBufferElementCount = 512 * 1000)
        {
            if (particleSystem == null)
            {
                recordedCount = 0;
                return null;
            }

            if (reset)
            {
                Utilities.SafeDispose(ref structuredBuffer);
                Utilities.SafeDisposeAll(readViews);
                readViews.Clear();
                currentOffset = 0;
            }
            if (structuredBuffer == null)
            {
                structuredBuffer = graphicsDevice.ResourceFactory.CreateWriteableStructuredBuffer<Vector3>(maxBufferElementCount);
                bufferElementCount = maxBufferElementCount;
            }

            if (particleSystem.FrameIndex == 0)
            {
                Utilities.SafeDisposeAll(readViews);
                readViews.Clear();
                currentOffset = 0;
            }

            if (particleSystem.FrameIndex < frameCount)
            {
                var count = (int)particleSystem.CountHandler.GetEmitData(graphicsDevice.GraphicsContext).EmitCount;
                // A frame that would reach the end is skipped whole, not copied in part. With
                // 512000 elements, an offset of 511990 plus a count of 10 gives 512000, which is
                // not less, so nothing is copied.
                if (currentOffset + count < bufferElementCount)
                {
                    graphicsDevice.GraphicsContext.CopyBufferRegion(particleSystem.GetReadView(ParticleAttribute.Position).ParentBuffer, 0, structuredBuffer, positionSize * currentOffset, positionSize * count);
                    var readView = structuredBuffer.AcquireReadView(currentOffset, count);
                    currentOffset += count;
                    readViews.Add(readView);
                }
            }

            // Clamps the requested frame to the recorded range: frameIndex 7 with 3 frames returns
            // frame 2. With no frames, the clamped value is never used.
            var frameIndexNormalized = MathUtil.Clamp(frameIndex, 0, readViews.Count - 1);

            recordedCount = readViews.Count;
            if (readViews.Count > 0)
                return readViews[frameIndexNormalized];
            return null;
        }
    }
}
