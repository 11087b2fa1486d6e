/*
 * Base contract for controllers: each is given a scene-graph node container.
 */
using SeldaVik.API.DX11;
namespace SeldaVik.Nodes.SceneGraph
{
    public interface IController
    {
        void AssignContainer(ISceneGraphNodeContainer container);
    }
}
