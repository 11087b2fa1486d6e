/*
 * Controller that acts on a whole render scene through a single Apply call.
 */
using SeldaVik.API.DX11;
using SeldaVik.Core.DX11;
using SeldaVik.DX11.Interfaces;
using SeldaVik.DX11.SceneGraph;
using SeldaVik.Patches.DX11;
namespace SeldaVik.Nodes.SceneGraph
{
    public interface ISceneController : IController
    {
        void Apply(DX11RenderScene scene);
    }
}
