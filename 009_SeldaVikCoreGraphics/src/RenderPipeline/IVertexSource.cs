/*
 * Checks pixel material options and returns a flag along with a per-feature result.
 */
namespace SeldaVik.Core.Graphics.RenderPipeline
{
    public interface IVertexSource
    {
        bool CheckPixelMaterialOptions(ref PixelMaterialOptions pixelMaterialOptions, out VertexSourceResult result);
    }
}
