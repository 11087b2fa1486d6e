/*
 * Wraps a point generator type as a scene graph node. AssignContainer creates one generator with
 * its parameterless constructor and exposes that generator object itself, not the node, as
 * IPointGenerator2. It registers the generator's property bag with the container and relays the
 * generator's rebuild notification as the node's own event. The derived classes add only the
 * attribute that names them and the generator and property types.
 */
using System;

using SharpDX;
using FeralTic.DX11;
using FeralTic.DX11.Resources;
using FeralTic.DX11.Geometry;

using SeldaVik.API;
using SeldaVik.API.DX11;
using SeldaVik.DX11.SceneGraph;
using SeldaVik.DX11.Interfaces;
using SeldaVik.Core.DX11;
using SeldaVik.Core.DX11.Rendering;

namespace SeldaVik.Nodes.DX11
{
    public class PointGeneratorNode<TGen, TProp> : ISceneGraphNodeInstance
        where TGen : IPointGenerator2<TProp>, new()
        where TProp : class
    {
        protected ISceneGraphNodeContainer Container { get; private set; }

        TGen generator;
        public event EventHandler RebuildRequested;

        public void AssignContainer(ISceneGraphNodeContainer container)
        {
            this.Container = container;
            generator = new TGen();
            // Anything that looks up IPointGenerator2 here gets the generator instance, so it
            // subscribes to the generator's RebuildRequested directly rather than to the relayed
            // one.
            Container.BindInterface<IPointGenerator2>(generator);
            Container.RegisterProperties<TProp>(generator.Properties);
            generator.RebuildRequested += generator_RebuildRequested;
        }

        void generator_RebuildRequested(object sender, EventArgs e)
        {
            // The relayed event has this node as its sender instead of the generator, and nothing
            // is raised when there are no subscribers.
            if (RebuildRequested != null) RebuildRequested(this,new EventArgs());
        }

        public void Dispose()
        {
        }
    }
    [SceneGraphNodeAttribute(Name = "Random2d",
        Category = "Generator",
        SubCategory = "Point",
        SystemName = "flt.dx11.sg.pointgenerator.random2d")]
    public class RandomGeneratorNode : PointGeneratorNode<RandomGenerator2d, RandomGenerator2d.PropertyBag> { }
    [SceneGraphNodeAttribute(Name = "Random2dLerp",
        Category = "Generator",
        SubCategory = "Point",
        SystemName = "flt.dx11.sg.pointgenerator.random2dlerp")]
    public class RandomGeneratorNodeLerp : PointGeneratorNode<RandomGenerator2dLerp, RandomGenerator2dLerp.PropertyBag> { }

    [SceneGraphNodeAttribute(Name = "PoissonCircle",
        Category = "Generator",
        SubCategory = "Point",
        SystemName = "flt.dx11.sg.pointgenerator.poisson2d")]
    public class PoissonGeneratorNode : PointGeneratorNode<PoissonCircleGenerator2d, PoissonCircleGenerator2d.PropertyBag>{}

    [SceneGraphNodeAttribute(Name = "PoissonSimplex",
        Category = "Generator",
        SubCategory = "Point",
        SystemName = "flt.dx11.sg.pointgenerator.poissoncnoise")]
    public class PoissonSimplexGeneratorNode : PointGeneratorNode<PoissonSimplexCircleGenerator2d, PoissonSimplexCircleGenerator2d.PropertyBag> { }
}
