/*
 * Gathers Vector3 points from each IPointGenerator3 attached to a scene graph container. The
 * container's connect and disconnect events maintain the generator list and flag the cache as
 * stale, and so does a generator's RebuildRequested event; reading Data then rebuilds the full
 * list once.
 */
using SeldaVik.API.DX11;
using SeldaVik.Core.DX11.Rendering;
using SeldaVik.DX11.SceneGraph;
using SharpDX;
using System;
using System.Collections.Generic;

namespace SeldaVik.Core.DX11.Handlers
{
    public class PointGeneratorAggregate3
    {
        private List<IPointGenerator3> generators;
        private List<Vector3> data;
        
        /// <summary>
        /// False at construction, so Data returns an empty list until a generator connects or
        /// requests a rebuild.
        /// </summary>
        private bool needrebuild;

        public PointGeneratorAggregate3(ISceneGraphNodeContainer container)
        {
            generators = new List<IPointGenerator3>();
            data = new List<Vector3>(4096);
            container.AddHandler<IPointGenerator3>(true);

            container.Sink.SubObjectConnected += new SubObjectConnectionDelegate(SubObjectConnected);
            container.Sink.SubObjectDisconnected += new SubObjectConnectionDelegate(SubObjectDisconnected);
        }

        public List<Vector3> Data
        {
            get
            {
                if (needrebuild)
                {
                    data.Clear();
                    foreach (var pg in generators)
                    {
                        // Output keeps the generators' connection order.
                        data.AddRange(pg.Generate());
                    }

                    needrebuild = false;
                }
                // Always the same list instance, cleared and refilled on rebuild, so a reference
                // kept by a caller changes under it.
                return data;
            }
        }

        private void SubObjectConnected(object instance)
        {
            if (instance is IPointGenerator3)
            {
                var gen = (IPointGenerator3)instance;
                gen.RebuildRequested += pg_RebuildRequested;
                generators.Add(gen);
                needrebuild = true;
            }
        }

        private void SubObjectDisconnected(object instance)
        {
            if (instance is IPointGenerator3)
            {
                var gen = (IPointGenerator3)instance;
                // Detaching the handler stops a removed generator from flagging later rebuilds.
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
