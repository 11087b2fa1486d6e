using SharpDX.Direct2D1;

namespace SeldaVik.Graphics.Direct2D
{
    /// <summary>
    /// Adds one item (line, bezier) to the open figure of a geometry sink.
    /// </summary>
    public delegate void PathItemDelegate(GeometrySink sink);
}
