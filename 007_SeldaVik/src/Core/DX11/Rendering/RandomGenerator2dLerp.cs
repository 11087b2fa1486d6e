/*
 * Builds two random sets of 2d points from the same count and width but separate seeds. It then
 * blends each pair of points by one shared factor into a single list, so the output can be moved
 * gradually from one set to the other. The settings live in a nested property bag, and a change to
 * any of them raises PropertyChanged. The generator forwards that as RebuildRequested to listeners
 * that should call Generate again. Settings are read afresh on every Generate call.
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
    /// World space point generator for up to 2d
    ///  this is run on the CPU.
    ///  this one generates two sets of 2d vertices and
    ///  then lerps them, this enables the ability
    ///  to do blendings between two different random sets of points.
    /// </summary>
    public class RandomGenerator2dLerp : IPointGenerator2<RandomGenerator2dLerp.PropertyBag>
    {
        public RandomGenerator2dLerp()
        {
            Properties = new PropertyBag();
            // The handler is attached after the bag's constructor has run, so its defaults cause
            // no rebuild. Later changes to any setting call RequestRebuild.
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

            // This set shares ElementCount and Width with the first one and differs only by seed.
            // The loop below indexes it by the positions of the first array.
            var points2 =
                RandomGenerator.GenerateVector2(Properties.ElementCount, Properties.Seed2, Properties.Width);

            for (int i = 0; i < points.Length; i++)
            {
                // Each point becomes points[i] + (points2[i] - points[i]) * Lerp. With Lerp 0 the
                // first set's point is kept, and with 1 the second set's point is taken. With 0.5,
                // the pair (0,0) and (2,4) gives (1,2). This code does not clamp Lerp, and the
                // result overwrites the first array in place.
                points[i] = Vector2.Lerp(
                    points[i], points2[i], Properties.Lerp
                    );
            }

            // The blended array is copied into a new list for the caller.
            return new List<Vector2>(points);
        }

        private EventHandler rebuildRequested;
        public event EventHandler RebuildRequested
        {
            add
            {
                EventHandler handler = rebuildRequested;
                EventHandler assumed;
                // Subscribing retries a compare-exchange until no other thread has changed the
                // delegate list between the read and the write. This keeps concurrent
                // subscriptions from overwriting each other.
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
                // Unsubscribing uses the same retry loop. Removing a handler that is not
                // subscribed leaves the list unchanged.
                EventHandler assumed;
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
            // When nothing has subscribed, the request is dropped.
            if (rebuildRequested != null)
            {
                rebuildRequested(this, new EventArgs());
            }
        }

        public class PropertyBag
        {
            public PropertyBag()
            {
                // The seeds start as 0 and 1, so the two sets are generated from different seeds.
                // Lerp starts at 0 and is assigned directly to its field, and no one has
                // subscribed to PropertyChanged yet, so nothing is raised here.
                ElementCount = 16;
                Width = 1;
                Seed = 0;
                Seed2 = 1;
                lerp = 0f;
            }

            [Name("Element Count")]
            public int ElementCount
            {
                get { return elementcount; }
                set
                {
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

            public int Seed2
            {
                get { return seed2; }
                set
                {
                    if (seed2 != value)
                    {
                        seed2 = value;
                        RaisePropertyChanged();
                    }
                }
            }
            private int seed2;

            /// <summary>
            /// This is the blend factor Generate uses: 0 selects the first set and 1 the second. A
            /// changed value triggers a rebuild like any other setting.
            /// </summary>
            public float Lerp
            {
                get { return lerp; }
                set
                {
                    // An unchanged value raises nothing, so repeated assignments of the same
                    // factor cause no rebuild.
                    if (lerp != value)
                    {
                        lerp = value;
                        RaisePropertyChanged();
                    }
                }
            }
            private float lerp;

            private void RaisePropertyChanged()
            {
                if (PropertyChanged != null)
                {
                    // Listeners receive empty EventArgs, which say only that something changed.
                    PropertyChanged(this, new EventArgs());
                }
            }

            public event EventHandler PropertyChanged;
        }
    }
}
