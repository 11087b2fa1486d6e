/*
 * Post-processing stages. The values are implicit, 0 to 9 in declaration order, so inserting or
 * reordering members changes their numbers.
 */
namespace SeldaVik.Graphics.Direct3D11.SceneRenderer
{
    public enum ScenePostProcessorKind
    {
        AmbientOcclusion,
        DepthOfField,
        Bokeh,
        Fog,
        ProjectTexture,
        ResetAlpha,
        DrawTransparentObjects,
        Tonemap,
        Bloom,
        Antialias
    }
}
