/*
 * Marks a scene graph root that can be asked to render, with no arguments.
 */
namespace SeldaVik.API.DX11
{
    public interface ISceneGraphRootNode
    {
        void Render();
    }
}
