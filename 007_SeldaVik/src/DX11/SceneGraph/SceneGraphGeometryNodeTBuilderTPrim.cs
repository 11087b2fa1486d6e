/*
 * Geometry node made generic over a builder and a primitive descriptor. The descriptor's
 * properties are registered on the node's container, and any change to them marks the geometry
 * stale. The next Update then queues a device task that builds fresh geometry and swaps it in.
 */
using FeralTic.DX11;
using SeldaVik.API;
using SeldaVik.API.DX11;
using SeldaVik.Core.Graphics.Geometry;
using SeldaVik.DX11.Interfaces;
using SeldaVik.Runtime;
using SeldaVik.Runtime.Graph;
using SharpDX.Direct3D;
using System;

namespace SeldaVik.DX11.SceneGraph
{
    public class SceneGraphGeometryNode<TBuilder,TPrim> : SceneGraphGeometryNode where TBuilder: IGeometryBuilder<TPrim>,new() where TPrim: PrimitiveDescriptorBase,new()
    {
        TBuilder builder;
        TPrim descriptor;

        bool invalidate = false;
        protected override void Update()
        {
            var geom = Geometry;
            // A rebuild is queued when no geometry exists yet or after a descriptor change. The
            // flag is cleared at once, before the queued task has run, so several changes before
            // it runs lead to one rebuild.
            if(geom==null || invalidate)
            {
                resourceloader.AddLoadTask((device) =>
                {
                    geom = device.Primitives.FromBuilder<TBuilder, TPrim>(descriptor, false);
                    var old = Geometry;
                    Geometry = geom;
                    if (old != null)
                    {
                        // The old geometry is disposed only once its replacement is in place.
                        old.Dispose();
                    }
                });
            }
            invalidate = false;

        }

        protected override void Initialized()
        {
            descriptor = new TPrim();
            builder = new TBuilder();
            
                Container.RegisterProperties<TPrim>(descriptor);
            descriptor.PropertyChanged += ValueChanged;
        }

        void ValueChanged(object sender, EventArgs e)
        {
            invalidate = true;
        }
    }

}
