using SharpDX;

namespace SeldaVik.Core.Maths
{
    /// <summary>
    /// A 3D line segment from From to To.
    /// </summary>
    public struct Segment3
    {
        public Vector3 From;
        public Vector3 To;

        public Segment3(Vector3 from, Vector3 to)
        {
            this.From = from;
            this.To = to;
        }

        /// <summary>
        /// Unit vector from From towards To; zero for a segment of no length.
        /// </summary>
        public Vector3 Direction
        {
            get { return Vector3.Normalize(this.To - this.From); }
        }
    }
}
