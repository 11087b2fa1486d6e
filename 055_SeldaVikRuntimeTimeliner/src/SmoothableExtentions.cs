/*
 * Smooths a set of keyframes one at a time through the ISmoothable single-key overload.
 */
namespace SeldaVik.Runtime.Timeliner
{
    using System.Collections.Generic;

    public static class SmoothableExtentions
    {
        public static void Smooth(this ISmoothable smoothable, IEnumerable<Keyframe> keyFrames, float scale)
        {
            foreach (var keyFrame in keyFrames)
            {
                // Keys are smoothed one by one in enumeration order. On a BezierTrack, each call
                // stores the scale and raises its own KeyFramesChanged.
                smoothable.Smooth(keyFrame, scale);
            }
        }
    }
}
