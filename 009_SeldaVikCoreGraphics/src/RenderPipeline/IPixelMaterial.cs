/*
 * Lets a material state its feature needs for a given render phase.
 */
namespace SeldaVik.Core.Graphics.RenderPipeline
{
    public interface IPixelMaterial
    {
        PixelMaterialOptions GetMaterialOptions(RenderPhaseType renderPhase);
    }
}
