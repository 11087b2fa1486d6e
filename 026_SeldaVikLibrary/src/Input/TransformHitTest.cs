/*
 * Hit tests a point against a unit square, or a circle of radius 0.5, placed by a transform. It
 * does this by moving the point into the shape's local space with the inverse matrix. Every hit
 * fires Raised, and Source exposes this instance as the signal source, so a SignalEvent can latch
 * the hits.
 */
using System;

using SharpDX;

using SeldaVik.API;
using SeldaVik.Core.Attributes;
using SeldaVik.Core;
using SeldaVik.Core.Reflection;
using SeldaVik.Runtime;
using SeldaVik.Runtime.Attributes;

namespace SeldaVik.Library.Input
{
    [ServiceImporter]
    public class TransformHitTest : ISignalEventSource
    {
        [EventSource]
        public ISignalEventSource Source {
            // Returns the node itself, so hits raised by either method reach whatever subscribes
            // to Raised.
            get { return this; }
        }

        public event System.EventHandler Raised;

        [Metadata("flt.library.maths.transforms.hitsource.square", "HitSource", "Transform",
                  SubCategory = "Square",
                  Author = "Seldavik",
                  Help = "")]
        [Operator(true)]
        public bool HitSquare([Default(true)] bool enabled, Matrix transformIn, Vector2 point)
        {
            if (!enabled) return false;

            // The square and circle are defined in local space, so the point is mapped back
            // through the inverse instead of transforming the shape.
            var inverted = Matrix.Invert(transformIn);

            // TransformCoordinate applies the full matrix, including translation, and divides by
            // w. E.g. a transform that scales by 2 and then moves 3 along X maps (3.8, 0) back to
            // (0.4, 0).
            var transformed = Vector2.TransformCoordinate(point, inverted);

            // Bounds are inclusive, so the local square spans -0.5 to 0.5 on both axes; (0.4, 0)
            // is a hit.
            var hit = transformed.X >= -0.5f && transformed.X <= 0.5f &&
                      transformed.Y >= -0.5f && transformed.Y <= 0.5f;

            if (hit){
                // Raised fires on every evaluation that hits, not only on entry, so a listener
                // gets a signal on each call while the point stays inside.
                if (Raised != null) {
                    Raised(this, new EventArgs());
                }
            }
            return hit;
        }

        [Metadata("flt.library.maths.transforms.hitsource.circle", "HitSource", "Transform",
                  SubCategory = "Circle",
                  Author = "Seldavik",
                  Help = "")]
        [Operator(true)]
        public bool HitCircle([Default(true)] bool enabled, Matrix transformIn, Vector2 point)
        {
            if (!enabled) return false;

            var inverted = Matrix.Invert(transformIn);

            var transformed = Vector2.TransformCoordinate(point, inverted);

            var distance = Vector2.Distance(Vector2.Zero, transformed);

            // The radius of 0.5 is inclusive; local (0.3, 0.4) lies at distance 0.5 and counts as
            // a hit.
            var hit = distance <= 0.5f;

            if (hit) {
                if (Raised != null) {
                    Raised(this, new EventArgs());
                }
            }
            return hit;
        }
    }
}
