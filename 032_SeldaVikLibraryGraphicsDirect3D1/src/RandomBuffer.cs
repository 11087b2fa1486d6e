/*
 * Fills immutable structured buffers with seeded random data: floats, Vector2s, Vector3s or
 * barycentric values, one node method per kind. Each method follows the same path. It releases the
 * previous view through Dispose, generates count values when count is positive, uploads them, and
 * keeps only the new read view. The instance holds at most one view, and whichever method ran last
 * owns it.
 */
using System;
using SeldaVik.Runtime.Attributes;
using SharpDX;
using SeldaVik.Core.Attributes;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Core.Maths.Generators;

namespace SeldaVik.Library.Graphics.Direct3D11
{
    [ServiceImporter]
    public class RandomBuffer : IDisposable
    {
        private Direct3D11GraphicsDevice graphicsDevice;
        /// <summary>
        /// The single view shared by all four methods. Calling any method replaces it.
        /// </summary>
        private StructuredBufferReadView readView;

        public RandomBuffer(Direct3D11GraphicsDevice graphicsDevice)
        {
            if (graphicsDevice == null)
            {
                throw new ArgumentNullException(nameof(graphicsDevice));
            }
            this.graphicsDevice = graphicsDevice;
        }

        [Metadata("flt.library.graphics.direct3d11.buffers.random1d", "RandomBuffer1d", "Direct3D11", SubCategory = "", Author = "daldetro", Help = "")]
        [Operator(false)]
        [IfAnyChanged]
        public StructuredBufferReadView Random1d(
            float input,
            [Default(1f)] float width,
            int seed,
            [Default(1)] int count)
        {
            // Releases the previous view before possibly creating a new one.
            Dispose();

            // A count of zero or less skips generation and upload, so no new buffer is made.
            if (count > 0)
            {
                // Count, seed, width and input go straight to the generator, which returns an
                // array of count floats.
                var r1d = RandomGenerator.GenerateFloat(count, seed, width, input);
                // Only the read view is kept. The local buffer reference is disposed at the end of
                // the using block.
                using (var buffer = graphicsDevice.ResourceFactory.CreateImmutableStructuredBuffer(r1d, r1d.Length))
                {
                    readView = buffer.AcquireReadView();
                }
            }
            return readView;
        }

        [Metadata("flt.library.graphics.direct3d11.buffers.random2d", "RandomBuffer2d", "Direct3D11", SubCategory = "", Author = "daldetro", Help = "")]
        [Operator(false)]
        [IfAnyChanged]
        public StructuredBufferReadView Random2d(
            Vector2 input,
            [Default (1f)] Vector2 width,
            int seed,
            [Default(1)] int count)
        {
            Dispose();

            if (count > 0)
            { 
                // Same flow as Random1d, but with per-axis width and input as Vector2.
                var r2d = RandomGenerator.GenerateVector2(count, seed, width, input);
                using (var buffer = graphicsDevice.ResourceFactory.CreateImmutableStructuredBuffer(r2d, r2d.Length))
                {
                    readView = buffer.AcquireReadView();
                }
            }
            return readView;
        }

        [Metadata("flt.library.graphics.direct3d11.buffers.random3d", "RandomBuffer3d", "Direct3D11", SubCategory = "", Author = "daldetro", Help = "")]
        [Operator(false)]
        [IfAnyChanged]
        public StructuredBufferReadView Random3d(
            Vector3 input,
            [Default (1f)] Vector3 width,
            int seed,
            [Default(1)] int count)
        {
            Dispose();

            if (count > 0)
            {
                // Same flow again, with Vector3 width and input.
                var r3d = RandomGenerator.GenerateVector3(count, seed, width, input);
                using (var buffer = graphicsDevice.ResourceFactory.CreateImmutableStructuredBuffer(r3d, r3d.Length))
                {
                    readView = buffer.AcquireReadView();
                }
            }
            return readView;
        }

        [Metadata("flt.library.graphics.direct3d11.buffers.randombarycentric", "BarycentricBuffer", "Direct3D11", SubCategory = "", Author = "daldetro", Help = "")]
        [Operator(false)]
        [IfAnyChanged]
        public StructuredBufferReadView RandomBarycentric(
            int seed,
            [Default(1)] int count)
        {
            Dispose();

            if (count > 0)
            {
                // Unlike the other generators, this one takes seed first and count second.
                var raybarycentric = BarycentricGenerator.Generate(seed, count);
                using (var buffer = graphicsDevice.ResourceFactory.CreateImmutableStructuredBuffer(raybarycentric, raybarycentric.Length))
                {
                    readView = buffer.AcquireReadView();
                }
            }
            return readView;
        }

        /// <summary>
        /// Releases the current view. Every generating method calls this first.
        /// </summary>
        public void Dispose()
        {
            SeldaVik.Core.Utilities.SafeDispose(ref readView);
        }
    }
}
