/*
 * Side textures that a scene renderer exposes through GetTexture, with explicit values 0 to 2.
 */
namespace SeldaVik.Graphics.Direct3D11.SceneRenderer
{
    public enum SceneTextureKind
    {
        Depth = 0,
        Stencil = 1,
        Emissive = 2
    }
}
