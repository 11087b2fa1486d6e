/*
 * Samples Poisson disc points inside a rectangle, circle or ellipse, using a Random seeded from
 * the input. Each 2D point is remapped onto a chosen plane at an elevation to make a 3D point. The
 * points are then uploaded as an immutable structured buffer of Vector3. The instance keeps at
 * most one read view, which each method releases through Dispose before it builds the next one.
 * Each method also reports the point count through its out parameter.
 */
using System;
using System.Linq;
using SharpDX;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Core.Maths.Generators;
using SeldaVik.Core.Graphics;
using SeldaVik.Core.Attributes;
using SeldaVik.Runtime.Attributes;

namespace SeldaVik.Library.Graphics.Direct3D11
{
    [ServiceImporter]
    public class DiscBuffers : IDisposable
    {
        private Direct3D11GraphicsDevice graphicsDevice;
        /// <summary>
        /// Shared by all three sampling methods. Whichever method ran last owns the current view.
        /// </summary>
        private StructuredBufferReadView readView;

        public DiscBuffers(Direct3D11GraphicsDevice graphicsDevice)
        {
            if (graphicsDevice == null)
            {
                throw new ArgumentNullException(nameof(graphicsDevice));
            }
            this.graphicsDevice = graphicsDevice;
        }

        [Metadata("flt.library.graphics.direct3d11.buffers.discbox", "PoissonDisc", "Direct3D11", SubCategory = "Box", Author = "daldetro", Help = "")]
        [Operator(false)]
        [IfAnyChanged]
        [Order(-1)]
        public StructuredBufferReadView DiscBox(RectangleF rectangle,
                                                [Default(1f)] float minDistance,
                                                PlaneAxis plane,
                                                float elevation,
                                                int seed,
                                                out int count)
        {
            // Releases the view from the previous call so the new one doesn't leak when it
            // replaces it.
            Dispose();

            // A fixed seed yields the same random sequence, so identical inputs reproduce the same
            // point set.
            var rand = new Random(seed);
            var p2 = PoissonDiscGenerator.SampleRectangle(rectangle, minDistance, null, rand).ToArray();
            // Each sample's X and Y are mapped into 3D on the selected plane, with elevation as
            // the third coordinate.
            var p3 = p2.Select(p => plane.RemapFromXY(p.X, p.Y, elevation)).ToArray();

            // When sampling produces no points, no buffer is created, and count reports 0.
            if (p2.Length > 0)
            {
                // Only the read view is kept. The local buffer reference is disposed when the
                // using block ends.
                using (var buffer = graphicsDevice.ResourceFactory.CreateImmutableStructuredBuffer<Vector3>(p3, p3.Length))
                {
                    readView = buffer.AcquireReadView();
                }
            }

            // The count matches the number of Vector3 elements uploaded, for example 0 when the
            // region yields no samples.
            count = p2.Length;
            return readView; 
        }

        [Metadata("flt.library.graphics.direct3d11.buffers.disccircle", "PoissonDisc", "Direct3D11", SubCategory = "Circle", Author = "daldetro", Help = "")]
        [Operator(false)]
        [IfAnyChanged]
        [Order(-1)]
        public StructuredBufferReadView DiscCircle(Vector2 center,
                                                    [Default(2f)] float radius,
                                                    [Default(1f)] float minDistance,
                                                    PlaneAxis plane,
                                                    float elevation,
                                                    int seed,
                                                    out int count)
        {
            // Same flow as DiscBox: release the old view, sample with a seeded Random, remap, then
            // upload.
            Dispose();

            var rand = new Random(seed);
            var p2 = PoissonDiscGenerator.SampleCircle(center, radius, minDistance, null, rand).ToArray();
            var p3 = p2.Select(p => plane.RemapFromXY(p.X, p.Y, elevation)).ToArray();

            if (p2.Length > 0)
            {
                using (var buffer = graphicsDevice.ResourceFactory.CreateImmutableStructuredBuffer<Vector3>(p3, p3.Length))
                {
                    readView = buffer.AcquireReadView();
                }
            }

            count = p2.Length;
            return readView;
        }

        [Metadata("flt.library.graphics.direct3d11.buffers.discellipse", "PoissonDisc", "Direct3D11", SubCategory = "Ellipse", Author = "daldetro", Help = "")]
        [Operator(false)]
        [IfAnyChanged]
        [Order(-1)]
        public StructuredBufferReadView DiscEllipse(Vector2 center,
                                                    [Default(2f)] Vector2 radius,
                                                    [Default(1f)] float minDistance,
                                                    PlaneAxis plane,
                                                    float elevation,
                                                    int seed,
                                                    out int count)
        {
            // Same flow as the other shapes. The ellipse takes a per-axis radius and one extra
            // argument that the other samplers don't take.
            Dispose();

            var rand = new Random(seed);
            var p2 = PoissonDiscGenerator.SampleEllipse(center, radius, minDistance, 30, null, rand).ToArray();
            var p3 = p2.Select(p => plane.RemapFromXY(p.X, p.Y, elevation)).ToArray();

            if (p2.Length > 0)
            {
                using (var buffer = graphicsDevice.ResourceFactory.CreateImmutableStructuredBuffer<Vector3>(p3, p3.Length))
                {
                    readView = buffer.AcquireReadView();
                }
            }

            count = p2.Length;
            return readView;
        }

        /// <summary>
        /// Releases only the current read view. Each sampling method also calls it before building
        /// a new buffer.
        /// </summary>
        public void Dispose()
        {
            SeldaVik.Core.Utilities.SafeDispose(ref readView);
        }
    }
}
