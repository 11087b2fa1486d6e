/*
 * Produces a list of random 2d points on demand, using count, seed and width settings held in a
 * nested property bag. The generator also tells listeners when those settings change, so they can
 * call Generate again. Each changed setting raises the bag's PropertyChanged event, and the
 * generator turns that into its own RebuildRequested event. Generate reads the current settings on
 * every call and keeps no points between calls.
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
    /// <summary>
    /// World space random vertex generator for up to 2d
    ///  generate a list of vertices in a random manner
    ///  this is run on the CPU.
    /// </summary>
    public class RandomGenerator2d : IPointGenerator2<RandomGenerator2d.PropertyBag>
    {
        public RandomGenerator2d()
        {
            // The bag is created before the handler is attached, so the defaults set in its
            // constructor raise no rebuild. Every later change to a setting is forwarded to
            // RequestRebuild.
            Properties = new PropertyBag();
            Properties.PropertyChanged += (src, args) => RequestRebuild();
        }

        private PropertyBag properties;
        public PropertyBag Properties
        {
            get { return properties; }
            private set { properties = value; }
        }

        public List<Vector2> Generate()
        {
            var points = 
                RandomGenerator.GenerateVector2(Properties.ElementCount, Properties.Seed, Properties.Width);

            // The points are copied into a new list, so each call hands back a list of its own.
            return new List<Vector2>(points);
        }

        private EventHandler rebuildRequested;
        public event EventHandler RebuildRequested
        {
            add
            {
                EventHandler handler = rebuildRequested;
                EventHandler assumed;
                // Subscribing uses no lock. The current delegate list is read and combined with
                // the new handler, then written back only if the field still holds what was read.
                // If another thread changed it in between, the loop retries with the newer list,
                // so no subscription is lost.
                do
                {
                    assumed = handler;
                    EventHandler combined = (EventHandler)Delegate.Combine(assumed, value);
                    handler = System.Threading.Interlocked.CompareExchange(ref rebuildRequested, combined, assumed);
                } while (handler != assumed);
            }
            remove
            {
                EventHandler handler = rebuildRequested;
                EventHandler assumed;
                // Unsubscribing uses the same retry loop. Removing a handler that was never added
                // leaves the list as it was.
                do
                {
                    assumed = handler;
                    EventHandler removed = (EventHandler)Delegate.Remove(assumed, value);
                    handler = System.Threading.Interlocked.CompareExchange(ref rebuildRequested, removed, assumed);
                } while (handler != assumed);
            }
        }

        public void RequestRebuild()
        {
            if (rebuildRequested != null)
            {
                rebuildRequested(this, new EventArgs());
            }
        }

        public class PropertyBag
        {
            public PropertyBag()
            {
                // The defaults are 16 points, width 1 and seed 0. No one has subscribed to
                // PropertyChanged yet, so these assignments raise nothing.
                ElementCount = 16;
                Width = 1;
                Seed = 0;
            }

            [Name("Element Count")]
            public int ElementCount
            {
                get { return elementcount; }
                set
                {
                    // Assigning the current value is ignored, so a repeated assignment does not
                    // cause a rebuild.
                    if (elementcount != value)
                    {
                        elementcount = value;
                        RaisePropertyChanged();
                    }
                }
            }
            private int elementcount;

            public float Width
            {
                get { return width; }
                set
                {
                    if (width != value)
                    {
                        width = value;
                        RaisePropertyChanged();
                    }
                }
            }
            private float width;

            public int Seed
            {
                get { return seed; }
                set
                {
                    if (seed != value)
                    {
                        seed = value;
                        RaisePropertyChanged();
                    }
                }
            }
            private int seed;

            private void RaisePropertyChanged()
            {
                if (PropertyChanged != null)
                {
                    // The empty EventArgs tell listeners only that some setting changed, not which
                    // one.
                    PropertyChanged(this, new EventArgs());
                }
            }

            public event EventHandler PropertyChanged;
        }
    }
}
