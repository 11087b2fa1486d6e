using System.Linq;
using FeralTic.DX11;
using SeldaVik.API;
using SeldaVik.API.DX11;
using SeldaVik.Core.Application;
using SeldaVik.Core.DX11.Renderer;
using SeldaVik.Core.Model.Graph;
using SeldaVik.DX11.Nodes;
using SeldaVik.DX11.SceneGraph;

namespace SeldaVik.Tests.SceneGraph
{
    /// <summary>
    /// Registry nodes for the scene-graph tests.
    /// </summary>
    static class SceneGraphNodes
    {
        // The scene-graph node class that carries this system name, as the player's registry lists it,
        // in a container whose scene manager processes children and loads resources at once.
        internal static SceneGraphNodeContainer Create(RenderDevice device, RenderContext context, IFlareContext flare, string systemName)
        {
            var type = typeof(ParticleSystemNode).Assembly.GetTypes().Single(t =>
                t.GetCustomAttributes(typeof(SceneGraphNodeAttribute), false).Cast<SceneGraphNodeAttribute>().Any(a => a.SystemName == systemName));
            var manager = new SceneManagerAggregate(new BasicChildProcessor(), new ImmediateResourceLoader(device, context));
            var container = new SceneGraphNodeContainer(manager, device, context);
            container.Initialize(new Node(new NodeCreationArgs(type.Name, 0, 0)), flare, type);
            return container;
        }

        internal static void Set<T>(SceneGraphNodeContainer container, string name, T value)
        {
            ((INodeParameter<T>)container.Parameters.Single(p => p.Name == name)).Value = value;
        }
    }
}
