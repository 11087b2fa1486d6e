using SeldaVik.Runtime.Attributes;
using SharpDX;

namespace SeldaVik.Library.Maths
{
    /// <summary>
    /// Viewport operations
    /// </summary>
    [FunctionLibrary("Viewport")]
    public static class Viewports
    {
        /// <summary>
        /// Creates a viewport.
        /// </summary>
        /// <param name="x">Origin point X</param>
        /// <param name="y">Origin point Y</param>
        /// <param name="width">Width</param>
        /// <param name="height">Height</param>
        /// <param name="minimumDepth">Minimum depth</param>
        /// <param name="maximumDepth">Maximum depth</param>
        /// <returns>Viewport</returns>
        [MetadataAttribute("flt.library.maths.viewport.join", "Viewport", "Join", Author = "Seldavik", Help = "Creates a viewport")]
        [SlicewiseAttribute(false)]
        [OperatorAttribute(false)]
        public static ViewportF JoinViewport(float x,float y, float width = 1.0f, float height = 1.0f, float minimumDepth = 0.0f, float maximumDepth = 1.0f)
        {
            // ViewportF takes its arguments in the order x, y, width, height, minimum depth,
            // maximum depth. The default depth range is 0..1.
            return new ViewportF(x, y, width, height, minimumDepth, maximumDepth);
        }

        /// <summary>
        /// Creates a viewport.
        /// </summary>
        /// <param name="origin">Origin point</param>
        /// <param name="size">Size</param>
        /// <param name="width">Width</param>
        /// <param name="height">Height</param>
        /// <param name="minimumDepth">Minimum depth</param>
        /// <param name="maximumDepth">Maximum depth</param>
        /// <returns>Viewport</returns>
        [MetadataAttribute("flt.library.maths.viewport.join2", "Viewport", "Join", SubCategory = "2d" ,Author = "Seldavik", Help = "Creates a viewport")]
        [SlicewiseAttribute(false)]
        [OperatorAttribute(false)]
        public static ViewportF JoinViewport(Vector2 origin,Vector2 size, float width = 1.0f, float height = 1.0f, float minimumDepth = 0.0f, float maximumDepth = 1.0f)
        {
            // The size vector supplies the width and height, and the origin supplies the position.
            return new ViewportF(origin.X, origin.Y, size.X, size.Y, minimumDepth, maximumDepth);
        }

        /// <summary>
        /// Creates a viewport.
        /// </summary>
        /// <param name="rectangle">Rectangle space</param>
        /// <param name="minimumDepth">Minimum depth</param>
        /// <param name="maximumDepth">Maximum depth</param>
        /// <returns>Viewport</returns>
        [MetadataAttribute("flt.library.maths.viewport.joinrect", "Viewport", "Join", SubCategory = "Rectangle", Author = "Seldavik", Help = "Creates a viewport")]
        [SlicewiseAttribute(false)]
        [OperatorAttribute(false)]
        public static ViewportF JoinViewport(RectangleF rectangle, float minimumDepth = 0.0f, float maximumDepth = 1.0f)
        {
            // The rectangle supplies the position and size, and only the depth range is taken from
            // the parameters.
            return new ViewportF(rectangle.X, rectangle.Y, rectangle.Width, rectangle.Height, minimumDepth, maximumDepth);
        }
    }
}
