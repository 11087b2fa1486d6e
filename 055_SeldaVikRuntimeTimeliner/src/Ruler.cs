/*
 * Time markers ordered by their Time, either through their own CompareTo or through the separate
 * RulerComparer, which applies the same ordering.
 */
namespace SeldaVik.Runtime.Timeliner
{
    using System;
    using System.Collections.Generic;

    public class Ruler : IComparable<Ruler>
    {
        public float Time { get; set; }

        public Ruler(float time)
        {
            Time = time;
        }

        public int CompareTo(Ruler other)
        {
            // float.CompareTo places NaN before every other time.
            return Time.CompareTo(other.Time);
        }
    }

    public class RulerComparer : IComparer<Ruler>
    {

        public int Compare(Ruler x, Ruler y)
        {
            return x.Time.CompareTo(y.Time);
        }
    }
}
