/*
 * Collects triangle indices as 16-bit values in a growable list, adding three per appended triple,
 * so ElementCount is three times the number of triangles appended.
 */
using SeldaVik.Core.Collections;
using SharpDX;

namespace SeldaVik.Core.Graphics.Geometry
{
    public class ShortListIndexAppender
    {
        private StructList<short> data;
        public int ElementCount { get { return this.data.Count; } }
        public StructList<short> Data { get { return data; } }

        public ShortListIndexAppender()
        {
            this.data = new StructList<short>();
        }

        public ShortListIndexAppender(int initialCapacity)
        {
            this.data = new StructList<short>(initialCapacity);
        }

        public void Append(Int3 indices)
        {
            // Each cast keeps only the low 16 bits, so an index of 40000 is stored as -25536.
            this.data.Add((short)indices.X);
            this.data.Add((short)indices.Y);
            this.data.Add((short)indices.Z);
        }
    }
}
