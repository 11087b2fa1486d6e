using SeldaVik.Core.Attributes;
using SharpDX.Direct2D1;

namespace SeldaVik.Graphics.Direct2D
{
    /// <summary>
    /// Creates a Brush
    /// </summary>
    [Name("Direct2D Brush")]
    public delegate Brush BrushFactoryDelegate(ImmediateRenderer renderer);
}
