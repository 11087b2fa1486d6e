using SharpDX.Direct2D1;

namespace SeldaVik.Graphics.Direct2D
{
    /// <summary>
    /// Creates a indexed brush
    /// </summary>
    public delegate Brush IndexedBrushFactoryDelegate(ImmediateRenderer renderer, int index);
}
