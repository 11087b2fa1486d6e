// Stand-in for SharpDX.Direct2D1's stroke styles (see README.md): a stroke style keeps the factory
// and the properties it was made from.
namespace SharpDX.Direct2D1
{
    public enum CapStyle { Flat = 0, Square = 1, Round = 2, Triangle = 3 }

    public enum LineJoin { Miter = 0, Bevel = 1, Round = 2, MiterOrBevel = 3 }

    public enum DashStyle { Solid = 0, Dash = 1, Dot = 2, DashDot = 3, DashDotDot = 4, Custom = 5 }

    public struct StrokeStyleProperties
    {
        public CapStyle StartCap;
        public CapStyle EndCap;
        public CapStyle DashCap;
        public LineJoin LineJoin;
        public float MiterLimit;
        public DashStyle DashStyle;
        public float DashOffset;
    }

    public class StrokeStyle : SharpDX.DXGI.StandInObject
    {
        private readonly StrokeStyleProperties properties;

        /// <summary>
        /// Takes no dash array, so DashStyle.Custom has no dashes to use; SharpDX has a constructor
        /// that also takes the dashes.
        /// </summary>
        public StrokeStyle(Factory factory, StrokeStyleProperties properties)
        {
            Factory = factory;
            this.properties = properties;
        }

        public Factory Factory { get; private set; }

        public CapStyle StartCap { get { return properties.StartCap; } }

        public CapStyle EndCap { get { return properties.EndCap; } }

        public CapStyle DashCap { get { return properties.DashCap; } }

        public LineJoin LineJoin { get { return properties.LineJoin; } }

        public float MiterLimit { get { return properties.MiterLimit; } }

        public DashStyle DashStyle { get { return properties.DashStyle; } }

        public float DashOffset { get { return properties.DashOffset; } }
    }
}
