/*
 * Converts a node's cell bounds into a positioned pixel rectangle using the grid's snap and
 * spacing, and resizes its cell bounds in place.
 */
using SeldaVik.API;
using SharpDX;

namespace SeldaVik.Runtime.ControlLayout
{
    public static class ControlNodeExtensionMethods
    {
        public static RectangleF ApplyGridSettings(this ControlNode node, Vector2 origin, ControlLayoutGridSettings gridSettings)
        {
            Rectangle gridRect = node.SnappedBounds;
            // Cell spacing only offsets position: X=2, snap 40, spacing 10 gives 100, while width
            // stays cells times snap.
            float gridX = gridRect.X*(gridSettings.GridSnap + gridSettings.GridSpaceX);
            float gridY = gridRect.Y*(gridSettings.GridSnap + gridSettings.GridSpaceY);
            float gridW = gridRect.Width*gridSettings.GridSnap;
            float gridH = gridRect.Height*gridSettings.GridSnap;

            return new RectangleF(gridX + origin.X, gridY + origin.Y, gridW, gridH);
        }

        public static void Resize(this ControlNode node, int width, int height)
        {
            // Works only because SnappedBounds is a field; a struct property would not allow
            // changing its members like this.
            node.SnappedBounds.Width = width;
            node.SnappedBounds.Height = height;
        }
    }
}
