/*
 * Scene renderer: PrepareScene takes the render data, RenderScene returns the rendered texture,
 * and GetTexture returns a side texture by kind.
 */
using SeldaVik.Core.Graphics;

namespace SeldaVik.Graphics.Direct3D11.SceneRenderer
{
    public interface ISceneRenderer
    {
        void PrepareScene(SceneRenderData renderData);
        Texture2dReadView RenderScene(SceneRenderData rendrData);
        Texture2dReadView GetTexture(SceneTextureKind kind);
    }
}
