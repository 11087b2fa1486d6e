/*
 * Exposes a palette structured buffer plus a Copy operation that takes a render context.
 */
namespace SeldaVik.Core.DX11.Rendering
{
    using FeralTic.DX11;
    using FeralTic.DX11.Resources;

    public interface IColorPalette
    {
        DX11StructuredBuffer Buffer { get; }

        void Copy(RenderContext context);
    }
}
