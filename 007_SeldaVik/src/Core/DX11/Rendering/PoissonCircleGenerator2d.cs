/*
 * Produces a seeded set of 2D points spread inside a circle by Poisson disc sampling, and tells
 * listeners when its settings change so they can regenerate. Settings live in a nested property
 * bag whose setters fire a change event only when the new value differs from the stored one. The
 * constructor wires that event to RequestRebuild, which raises RebuildRequested. Generate builds a
 * new Random from the seed on every call, so each call restarts the random sequence from the same
 * seed.
 */
using SeldaVik.Core.Maths.Generators;
using SeldaVik.Common.Maths;
using SharpDX;
using System;
using System.Collections.Generic;

namespace SeldaVik.Core.DX11.Rendering
{
    public class PoissonCircleGenerator2d : IPointGenerator2<PoissonCircleGenerator2d.PropertyBag>
    {
        public event EventHandler RebuildRequested;
        public PropertyBag Properties { get; private set; }
        public PoissonCircleGenerator2d() 
        {
            Properties = new PropertyBag();
            // Every property bag change is forwarded as a rebuild request. The bag is created here
            // and cannot be replaced from outside because its setter is private, so this one
            // subscription covers every change.
            Properties.PropertyChanged += (src, args) => RequestRebuild();

        }
        public List<Vector2> Generate()
        {
            var rnd = new Random(Properties.Seed);
            // The radius is passed as equal x and y radii, so the ellipse sampler traces a circle.
            // Null goes where the simplex variant passes its noise filter.
            return PoissonDiscGenerator.SampleEllipse(Properties.Center, new Vector2(Properties.Radius), Properties.MinDist, Properties.PointIter, null, rnd);
        }
        public void RequestRebuild() 
        {
            // The null check avoids an exception when no one has subscribed.
            if (RebuildRequested != null) 
            {
                RebuildRequested.Invoke(this, new EventArgs());
            }
        }

        public class PropertyBag
        {
            /// <summary>
            /// Backing fields for the properties below. Each setter compares against its field and
            /// raises PropertyChanged only on a real change, so assigning the current value again
            /// triggers no rebuild.
            /// </summary>
            Vector2 center;
            float radius;
            int seed;
            int ptiter;
            float mindist;
            public PropertyBag() 
            {
                // These defaults go through the setters, but no handler is attached yet, so no
                // event fires during construction. With center zero and radius 0.5, points fall
                // inside a circle of diameter 1 around the origin.
                Center = Vector2.Zero;
                Radius = 0.5f;
                Seed = 0;
                MinDist = 0.01f;
                // The iteration count is written to its field directly rather than through
                // PointIter.
                ptiter = 5;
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
