/*
 * Scatters 2D points inside a rectangle, circle or ellipse so that no two are closer than a
 * spacing that may vary by position. Each shape reduces to a bounding rectangle plus an inside
 * test, and both go to Sample, which grows the set outward from one random first point. A list of
 * active indices picks a random origin, tries candidates in the ring around it, and drops the
 * origin once a full round of tries finds no room. A Random with the same seed and the same
 * arguments gives the same points.
 */
using System;
using System.Collections.Generic;
using SharpDX;

namespace SeldaVik.Core.Maths.Generators
{
    /// <summary>
    /// Poisson disc sampling (Bridson's algorithm): points no closer to each other than the
    /// minimum distance, which modulation (when given) multiplies at each candidate point.
    /// Each active point tries a number of candidates in the ring [d, 2d) around it before it
    /// retires.
    /// </summary>
    public static class PoissonDiscGenerator
    {
        private const int DefaultRejectionLimit = 30;

        public static List<Vector2> SampleRectangle(RectangleF rectangle, float minimumDistance, Func<Vector2, float> modulation, Random random)
        {
            return Sample(rectangle, p => rectangle.Contains(p), minimumDistance, DefaultRejectionLimit, modulation, random);
        }

        public static List<Vector2> SampleCircle(Vector2 center, float radius, float minimumDistance, Func<Vector2, float> modulation, Random random)
        {
            return SampleEllipse(center, new Vector2(radius), minimumDistance, DefaultRejectionLimit, modulation, random);
        }

        public static List<Vector2> SampleEllipse(Vector2 center, Vector2 radius, float minimumDistance, int rejectionLimit, Func<Vector2, float> modulation, Random random)
        {
            var bounds = new RectangleF(center.X - radius.X, center.Y - radius.Y, radius.X * 2, radius.Y * 2);
            // Scales the offset by each radius so the ellipse becomes the unit circle; points on
            // the border count as inside.
            Func<Vector2, bool> inside = p =>
            {
                float x = (p.X - center.X) / radius.X;
                float y = (p.Y - center.Y) / radius.Y;
                return x * x + y * y <= 1;
            };
            return Sample(bounds, inside, minimumDistance, rejectionLimit, modulation, random);
        }

        private static List<Vector2> Sample(RectangleF bounds, Func<Vector2, bool> inside, float minimumDistance, int rejectionLimit, Func<Vector2, float> modulation, Random random)
        {
            var points = new List<Vector2>();
            if (minimumDistance <= 0 || bounds.Width <= 0 || bounds.Height <= 0)
                return points;

            // The spacing at a point: with no modulation it is the fixed minimum, and a modulation
            // of 0.5 halves it there.
            Func<Vector2, float> distanceAt = p => modulation == null ? minimumDistance : minimumDistance * modulation(p);
            var active = new List<int>();

            Vector2 first;
            int attempts = 0;
            // The first point is drawn uniformly in the bounds until one falls inside, for at most
            // 1000 draws; a shape too thin to hit gives an empty list.
            do
            {
                first = new Vector2(bounds.X + (float)random.NextDouble() * bounds.Width, bounds.Y + (float)random.NextDouble() * bounds.Height);
            }
            while (!inside(first) && ++attempts < 1000);
            if (!inside(first))
                return points;

            points.Add(first);
            active.Add(0);

            while (active.Count > 0)
            {
                int slot = random.Next(active.Count);
                Vector2 origin = points[active[slot]];
                float distance = distanceAt(origin);
                bool found = false;

                for (int k = 0; k < rejectionLimit && !found; k++)
                {
                    double angle = random.NextDouble() * Math.PI * 2;
                    // The radius lies in [distance, 2 * distance): with distance 1, a draw of 0.3
                    // puts the candidate 1.3 from the origin.
                    float length = distance * (1 + (float)random.NextDouble());
                    var candidate = origin + new Vector2((float)Math.Cos(angle), (float)Math.Sin(angle)) * length;
                    // If the modulation gives a spacing of zero or less, no candidate is kept, so
                    // that origin retires after its tries.
                    if (!inside(candidate) || distance <= 0)
                        continue;

                    float candidateDistance = distanceAt(candidate);
                    bool free = true;
                    // The candidate is checked against every accepted point using the candidate's
                    // own spacing, a linear scan, so the total cost grows with the square of the
                    // point count.
                    for (int i = 0; i < points.Count && free; i++)
                        free = Vector2.Distance(points[i], candidate) >= candidateDistance;

                    if (free)
                    {
                        points.Add(candidate);
                        active.Add(points.Count - 1);
                        found = true;
                    }
                }

                // An origin stays active while it keeps finding room and retires only after
                // rejectionLimit failed tries in one round.
                if (!found)
                    active.RemoveAt(slot);
            }

            return points;
        }
    }
}
