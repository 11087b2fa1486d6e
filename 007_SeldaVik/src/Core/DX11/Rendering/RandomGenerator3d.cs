/*
 * Produces a seeded list of random 3D vectors, with the count, seed and width taken from a nested
 * property bag. The bag's setters raise a change event only when a value actually changes. The
 * constructor forwards that event to RequestRebuild, which raises RebuildRequested. Generate calls
 * RandomGenerator.GenerateVector3 with the current settings and copies the result into a new list
 * on each call.
 */
using SeldaVik.API;
using SeldaVik.Core.Attributes;
using SeldaVik.Core.Maths;
using SeldaVik.Core.Maths.Generators;
using SharpDX;
using System;
using System.Collections.Generic;

namespace SeldaVik.Core.DX11.Rendering
{
    public class RandomGenerator3d : IPointGenerator3<RandomGenerator3d.PropertyBag>
    {
        public RandomGenerator3d() 
        {
            Properties = new PropertyBag();
            // Any change to count, width or seed becomes a rebuild request for whoever listens to
            // RebuildRequested.
            Properties.PropertyChanged += (src, args) => RequestRebuild();

        }
        public event EventHandler RebuildRequested;
        public PropertyBag Properties { get; private set; }
        
        public List<Vector3> Generate()
        {
            // The arguments are passed in the order count, seed, width. The result is copied into
            // a new List, so each caller gets its own list.
            var v = RandomGenerator.GenerateVector3(Properties.ElementCount, Properties.Seed, Properties.Width);
            return new List<Vector3>(v);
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
            int elementcount;
            float width;
            int seed;
            public PropertyBag() 
            {
                // These defaults go through the setters before any subscriber is attached, so no
                // change event fires during construction.
                ElementCount = 16;
                Width = 1;
                Seed = 0;
            }
            [Name("Element Count")]
            public int ElementCount 
            {
                get => elementcount;
                set
                {
                    if (elementcount != value)
                    {
                        elementcount = value;
                        RaisePropertyChanged();
                    }
                }
            }
            public float Width
            {
                get => width;
                set
                {
                    if (width != value)
                    {
                        width = value;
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
            /// <summary>
            /// The event carries empty EventArgs, so listeners learn that something changed but not
            /// which property.
            /// </summary>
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
