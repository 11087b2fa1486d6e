/*
 * Samples 2D points inside a circle like the plain Poisson circle generator, but also hands the
 * sampler a filter built from layered simplex noise. The property bag holds the circle and
 * sampling settings plus the noise settings. Each setter raises a change event only on a real
 * change, and the constructor turns that event into RebuildRequested. Generate seeds a new Random
 * on each call. Its filter lambda reads Properties at the moment it runs, so it always uses the
 * current values.
 */
using SeldaVik.Core.Maths.Generators;
using SeldaVik.Common.Maths;
using SeldaVik.Common.Maths.Noise;
using SharpDX;
using System;
using System.Collections.Generic;

namespace SeldaVik.Core.DX11.Rendering
{
    public class PoissonSimplexCircleGenerator2d : IPointGenerator2<PoissonSimplexCircleGenerator2d.PropertyBag>
    {
        public event EventHandler RebuildRequested;
        public PropertyBag Properties { get; private set; }
        public PoissonSimplexCircleGenerator2d() 
        {
            Properties = new PropertyBag();
            Properties.PropertyChanged += (src, args) => RequestRebuild();

        }
        public List<Vector2> Generate()
        {
            // The filter shifts the point by Offset and evaluates simplex noise with Octaves
            // layers, Frequency.X as the frequency and Persistence. It then takes the absolute
            // value and adds Level. Only the X component of Frequency reaches the noise call. For
            // example, a noise value of -0.3 with the default Level of 1 gives 1.3. Because the
            // absolute value is never negative, the result is never below Level.
            Func<Vector2, float> filter = (ce) => (float)Math.Abs(SimplexNoise.Noise2D(ce.X + Properties.Offset.X, ce.Y + Properties.Offset.Y, Properties.Octaves, Properties.Frequency.X, Properties.Persistence)) + Properties.Level;
            // A new seeded Random on every call means repeated calls start from the same random
            // sequence.
            var rnd = new Random(Properties.Seed);
            return PoissonDiscGenerator.SampleEllipse(Properties.Center, new Vector2(Properties.Radius), Properties.MinDist, Properties.PointIter, filter, rnd);
        }
        public void RequestRebuild()
        {
            if (RebuildRequested != null)
            {
                RebuildRequested.Invoke(this, new EventArgs());
            }
        }

        public class PropertyBag
        {
            Vector2 center;
            float radius;
            int seed;
            int ptiter;
            float mindist;

            Vector2 freq;
            /// <summary>
            /// Level gets its default of 1 from a field initializer, not from the constructor.
            /// </summary>
            float pers, level = 1f;
            int octaves;
            Vector2 offset;
            public PropertyBag()
            {
                Center = Vector2.Zero;
                Radius = 0.5f;
                Seed = 0;
                MinDist = 0.01f;
                // The iteration count and the noise defaults below are written straight to their
                // fields, bypassing the setters. No subscriber exists yet, so no event would fire
                // either way.
                ptiter = 5;
                freq = Vector2.One;
                pers = 0.5f;
                octaves = 1;
                offset = Vector2.Zero;
            }

            public Vector2 Center
            {
                get => center;
                set
                {
                    if (center != value)
                    {
                        center = value;
                        RaisePropertyChanged();
                    }
                }
            }
            public float Radius
            {
                get => radius;
                set
                {
                    if (radius != value)
                    {
                        radius = value;
                        RaisePropertyChanged();
                    }
                }
            }
            public float MinDist
            {
                get => mindist;
                set
                {
                    if (mindist != value)
                    {
                        mindist = value;
                        RaisePropertyChanged();
                    }
                }
            }
            public int Seed
            {
                get => seed;
                set
                {
                    if (seed != value)
                    {
                        seed = value;
                        RaisePropertyChanged();
                    }
                }
            }
            public int PointIter
            {
                get => ptiter;
                set
                {
                    if (ptiter != value)
                    {
                        ptiter = value;
                        RaisePropertyChanged();
                    }
                }
            }
            /// <summary>
            /// The setter compares the whole vector, so changing only Y still raises a rebuild,
            /// even though Generate reads only X.
            /// </summary>
            public Vector2 Frequency
            {
                get => freq;
                set
                {
                    if (freq != value)
                    {
                        freq = value;
                        RaisePropertyChanged();
                    }
                }
            }
            /// <summary>
            /// Offset is added to the point's coordinates before sampling noise. Changing it slides
            /// the noise pattern without moving the circle.
            /// </summary>
            public Vector2 Offset
            {
                get => offset;
                set
                {
                    if (offset != value)
                    {
                        offset = value;
                        RaisePropertyChanged();
                    }
                }
            }
            public int Octaves
            {
                get => octaves;
                set
                {
                    if (octaves != value)
                    {
                        octaves = value;
                        RaisePropertyChanged();
                    }
                }
            }
            public float Persistence
            {
                get => pers;
                set
                {
                    if (pers != value)
                    {
                        pers = value;
                        RaisePropertyChanged();
                    }
                }
            }
            /// <summary>
            /// Level is added after the absolute value, so it shifts every filter result by the
            /// same amount. For example, Level 0.5 with noise -0.2 gives 0.7.
            /// </summary>
            public float Level
            {
                get => level;
                set
                {
                    if (level != value)
                    {
                        level = value;
                        RaisePropertyChanged();
                    }
                }
            }
            public event EventHandler PropertyChanged;
            void RaisePropertyChanged()
            {
                if (PropertyChanged != null)
                {
                    PropertyChanged.Invoke(this, new EventArgs());
                }
            }
        }
    }
}
