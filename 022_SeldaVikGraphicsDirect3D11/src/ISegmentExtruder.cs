/*
 * Supplies a geometry shader chosen from renderer and source options, and attaches to or detaches
 * from a graphics context.
 */
namespace SeldaVik.Graphics.Direct3D11
{
    using SeldaVik.Core.Graphics;

    public interface ISegmentExtruder
    {
        GeometryShaderResource GetShader(ref LineSegmentRendererOptions rendererOptions, ref LineSegmentSourceOptions sourceOptions);
        void Attach(Direct3D11GraphicsContext graphicsContext);
        void Detach(Direct3D11GraphicsContext graphicsContext);
    }
}
