/*
 * Creates a Direct2D stroke style from a renderer and an integer index.
 */
using SharpDX.Direct2D1;

namespace SeldaVik.Graphics.Direct2D
{
    public delegate StrokeStyle IndexedStrokeStyleFactoryDelegate(ImmediateRenderer renderer, int index);
}
