/*
 * Collection of keyframes that can report the earliest and latest time among them. From and To
 * rescan the whole list on every read, so the range always reflects the current list, including
 * after Remove.
 */
namespace SeldaVik.Runtime.Timeliner
{
    using System.Collections.Generic;
    using System.Linq;

    public class KeyframeGroup
    {
        private List<Keyframe> keyframes;

        private float min;
        private float max;

        public KeyframeGroup()
        {
            this.keyframes = new List<Keyframe>();
        }

        public IReadOnlyList<Keyframe> Keyframes
        {
            get
            {
                return this.keyframes;
            }
        }

        public KeyframeGroup(IEnumerable<Keyframe> keyframes)
        {
            // The enumerable is copied into a new list, so later changes to the source are not
            // seen here.
            this.keyframes = keyframes.ToList();
            this.Invalidate();
        }

        public void Remove(Keyframe kf)
        {
            this.keyframes.Remove(kf);
        }

        public void Add(Keyframe kf)
        {
            if (min == float.MinValue)
            {
                return;
            }

            if ((this.keyframes.Count == 0) || (kf.Time >= min) || (kf.Time <= max))
            {
                this.keyframes.Add(kf);
                // After a key is added, min and max are rescanned from all keys.
                this.Invalidate();
            }
        }

        public void Invalidate()
        {
            // On an empty list the scan leaves min at float.MaxValue and max at float.MinValue.
            min = float.MaxValue;
            max = float.MinValue;

            for (var i = 0; i < this.keyframes.Count; i++)
            {
                var kf = this.keyframes[i];

                min = kf.Time < min ? kf.Time : min;
                max = kf.Time > max ? kf.Time : max;
            }
        }

        public float From
        {
            get
            {
                this.Invalidate();
                return min;
            }
        }

        public float To
        {
            get
            {
                this.Invalidate();
                return max;
            }
        }
    }
}
