/*
 * Exposes a pixel shader and attaches itself to a graphics context.
 */
namespace SeldaVik.Graphics.Direct3D11.Algorithms
{
    public interface IPixelDistanceFieldGenerator
    {
        PixelShaderResource PixelShader { get; }
        void Attach(Direct3D11GraphicsContext graphicsContext);
    }
}
