/*
 * Immutable point pairing a time with a value; the temporal float keyframes use it as a handle
 * position in the time/value plane.
 */
namespace SeldaVik.Runtime.Timeliner
{
    public class BezierKnot<TValue>
    {
        private readonly float time;
        private readonly TValue value;

        public BezierKnot(float time, TValue value)
        {
            this.time = time;
            this.value = value;
        }

        public float Time
        {
            get
            {
                return this.time;
            }
        }

        public TValue Value
        {
            get
            {
                return this.value;
            }
        }
    }
}
