/*
 * Generic base for point generator nodes built on IPointGenerator3. AssignContainer must run
 * first: it creates a TGen, binds it as IPointGenerator3, registers its TProp property bag and
 * subscribes to its RebuildRequested. The node then re-raises each such request with itself as
 * sender.
 */
using System;
using SeldaVik.API;
using SeldaVik.API.DX11;
using SeldaVik.DX11.SceneGraph;
using SeldaVik.Core.DX11.Rendering;

namespace SeldaVik.Nodes.DX11
{
    public class PointGeneratorNode3<TGen, TProp> : ISceneGraphNodeInstance
       where TGen : SeldaVik.Core.DX11.Rendering.IPointGenerator3<TProp>, new()
       where TProp : class
    {
        TGen generator;

        protected ISceneGraphNodeContainer Container
        {
            get;
            private set;
        }

        public event EventHandler RebuildRequested;

        public void AssignContainer(ISceneGraphNodeContainer container)
        {
            this.Container = container;
            generator = new TGen();
            Container.BindInterface<IPointGenerator3>(generator);
            Container.RegisterProperties<TProp>(generator.Properties);
            generator.RebuildRequested += generator_RebuildRequested;
        }

        void generator_RebuildRequested(object sender, EventArgs e)
        {
            if (RebuildRequested != null)
                RebuildRequested.Invoke(this, new EventArgs());
        }


        public void Dispose()
        {

        }
    }

    /// <summary>
    /// Closes the base over RandomGenerator3d and its PropertyBag; the empty body means all
    /// behaviour comes from PointGeneratorNode3.
    /// </summary>
    [SceneGraphNode(Name = "Random3d", Category = "Generator", SubCategory = "Point", SystemName = "flt.dx11.sg.pointgenerator.random3d")]
    public class RandomGeneratorNode3 : PointGeneratorNode3<SeldaVik.Core.DX11.Rendering.RandomGenerator3d, SeldaVik.Core.DX11.Rendering.RandomGenerator3d.PropertyBag>
    {
    }
}
