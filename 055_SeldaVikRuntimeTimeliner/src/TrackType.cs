/*
 * Lists the kinds of timeline track, from boolean to composite.
 */
using System;

namespace SeldaVik.Runtime.Timeliner
{
    public enum TrackType
    {
        Boolean, Integer,
        String,
        FloatBezier,
        Composite, 
    }
}
