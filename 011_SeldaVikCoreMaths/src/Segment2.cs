using SharpDX;

namespace SeldaVik.Core.Maths
{
    /// <summary>
    /// A 2D line segment from From to To.
    /// </summary>
    public struct Segment2
    {
        public Vector2 From;
        public Vector2 To;

        public Segment2(Vector2 from, Vector2 to)
        {
            this.From = from;
            this.To = to;
        }

        /// <summary>
        /// Unit vector from From towards To; zero for a segment of no length.
        /// </summary>
        public Vector2 Direction
        {
            get { return Vector2.Normalize(this.To - this.From); }
        }

        /// <summary>
        /// The same segment in 3D, both ends at the given z.
        /// </summary>
        public Segment3 ToSegment3(float z)
        {
            return new Segment3(new Vector3(this.From, z), new Vector3(this.To, z));
        }
    }
}
