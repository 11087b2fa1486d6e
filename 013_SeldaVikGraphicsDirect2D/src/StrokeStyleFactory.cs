/*
 * Creates a Direct2D stroke style from a renderer alone, with no index.
 */
using SharpDX.Direct2D1;

namespace SeldaVik.Graphics.Direct2D
{
    public delegate StrokeStyle StrokeStyleFactoryDelegate(ImmediateRenderer renderer);
}
