/*
 * Declares two empty marker attributes, ClipAttribute and ClipGroupAttribute, with no members or
 * usage limits.
 */
using System;

namespace SeldaVik.Runtime.Timeliner.Attributes
{
    public class ClipAttribute : Attribute
    {
        public ClipAttribute()
        {

        }
    }

    public class ClipGroupAttribute : Attribute
    {
        public ClipGroupAttribute()
        {

        }
    }
}
