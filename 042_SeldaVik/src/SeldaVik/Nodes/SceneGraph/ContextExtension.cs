/*
 * Extension that walks the IResourceKeyObject sources connected to the container's sink and
 * returns the first whose ResourceKey equals name by ordinal comparison, or null when none
 * matches.
 */
using SeldaVik.API;
using SeldaVik.API.DX11;
using SeldaVik.DX11.SceneGraph;

namespace SeldaVik.Nodes.SceneGraph
{
    public static class ContextExtension
    {
        public static IResourceKeyObject FindResourceKey(this ISceneGraphNodeContainer container, string name)
        {
            foreach (IResourceKeyObject source in container.Sink.FindSources<IResourceKeyObject>())
            {
                if (source.ResourceKey == name)
                    return source;
            }
            return null;
        }

    }
}
