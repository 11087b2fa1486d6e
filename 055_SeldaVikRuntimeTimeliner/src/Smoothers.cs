namespace SeldaVik.Runtime.Timeliner
{
    /// <summary>
    /// Handle placement for float Bezier keys. The tangent at a key runs from its previous
    /// neighbour to its next one (or from the key itself at an end), and each handle is that
    /// tangent times scale, so a larger scale gives a rounder curve.
    /// </summary>
    public static class Smoothers
    {
        public static void SmoothFloat(FloatBezierKeyframe current, FloatBezierKeyframe previous, FloatBezierKeyframe next, float scale)
        {
            var from = previous != null ? previous.Vector : current.Vector;
            var to = next != null ? next.Vector : current.Vector;
            var tangent = (to - from) * scale;

            current.LeftHandle = -tangent;
            current.RightHandle = tangent;
        }
    }
}
