/*
 * Generic base for point generator nodes, typed by a generator TGen that must have a parameterless
 * constructor and a property bag class TProp. generator_RebuildRequested re-raises a generator's
 * rebuild request as this node's RebuildRequested, with the node as sender.
 */
using System;
using SeldaVik.API.DX11;
using SeldaVik.DX11.SceneGraph;
using SeldaVik.Core.DX11.Rendering;

namespace SeldaVik.Nodes.DX11
{
    public class PointGeneratorNode<TGen, TProp> : ISceneGraphNodeInstance
        where TGen : SeldaVik.Core.DX11.Rendering.IPointGenerator2<TProp>, new()
        where TProp : class
    {
        TGen generator;

        protected ISceneGraphNodeContainer Container
        {
            get; private set;
        }

        public event EventHandler RebuildRequested;

        void generator_RebuildRequested(object sender, EventArgs e)
        {
            if (RebuildRequested != null)
                RebuildRequested.Invoke(this, new EventArgs());
        }


        public void Dispose()
        {

        }
    }
}
