/*
 * Lets a controller, when Enabled, rewrite the SceneRenderData it is given and wrap an inner
 * ISceneRenderer in a renderer of its own.
 */
using SeldaVik.Core.Attributes;
using SeldaVik.Core.Graphics;
using SeldaVik.Graphics.Direct3D11.SceneRenderer;

namespace SeldaVik.Graphics.Direct3D11
{
    [Name("scene controller")]
    public interface ISceneRendererController
    {
        bool Enabled { get; }
        SceneRenderData ChangeRenderData(SceneRenderData renderData);
        ISceneRenderer CreateCustomRenderer(ISceneRenderer innerRenderer);
    }
}
