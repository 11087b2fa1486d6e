/*
 * Collects Vector2 points from every IPointGenerator2 connected to a scene graph container.
 * Connect and disconnect events keep the generator list current and mark the cached points stale,
 * as does any generator's RebuildRequested event; the Data getter regenerates the whole list on
 * its next read.
 */
using SeldaVik.API.DX11;
using SeldaVik.Core.DX11.Rendering;
using SeldaVik.DX11.SceneGraph;
using SharpDX;
using System;
using System.Collections.Generic;

namespace SeldaVik.Core.DX11.Handlers
{
    public class PointGeneratorAggregate2
    {
        private List<IPointGenerator2> generators;
        private List<Vector2> data;
        
        /// <summary>
        /// Starts false, so Data stays empty until a generator connects or asks for a rebuild.
        /// </summary>
        private bool needrebuild;

        public PointGeneratorAggregate2(ISceneGraphNodeContainer container)
        {
            generators = new List<IPointGenerator2>();
            data = new List<Vector2>(4096);
            container.AddHandler<IPointGenerator2>(true);

            container.Sink.SubObjectConnected += new SubObjectConnectionDelegate(SubObjectConnected);
            container.Sink.SubObjectDisconnected += new SubObjectConnectionDelegate(SubObjectDisconnected);
        }

        public List<Vector2> Data
        {
            get
            {
                if (needrebuild)
                {
                    data.Clear();
                    foreach (var pg in generators)
                    {
                        // Points are appended in the order the generators connected.
                        data.AddRange(pg.Generate());
                    }

                    needrebuild = false;
                }
                // The same list object is returned every time and cleared on the next rebuild, so
                // callers holding it see its contents change.
                return data;
            }
        }

        private void SubObjectConnected(object instance)
        {
            if (instance is IPointGenerator2)
            {
                var gen = (IPointGenerator2)instance;
                gen.RebuildRequested += pg_RebuildRequested;
                generators.Add(gen);
                needrebuild = true;
            }
        }

        private void SubObjectDisconnected(object instance)
        {
            if (instance is IPointGenerator2)
            {
                var gen = (IPointGenerator2)instance;
                // Unsubscribing keeps a removed generator from setting needrebuild afterwards.
                gen.RebuildRequested -= pg_RebuildRequested;
                generators.Remove(gen);
                needrebuild = true;
            }
        }


        void pg_RebuildRequested(object sender, EventArgs e)
        {
            needrebuild = true;
        }


    }
}
