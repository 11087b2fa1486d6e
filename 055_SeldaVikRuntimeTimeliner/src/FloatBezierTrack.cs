/*
 * Holds float keyframes joined by cubic Bezier segments and edits their handles. AddKeyFrame
 * inserts a keyframe in one of three ways: the first keyframe gets default flat handles, a key at
 * or before the start or after the end is paired with its neighbour through EaseInLinear and
 * EaseOutLinear, and a key inside the range splits the surrounding segment by de Casteljau
 * subdivision and rewrites the neighbours' handles. The Smooth overloads recompute tangents
 * through Smoothers.SmoothFloat for one keyframe or for all of them, between SuspendUpdate and
 * ResumeUpdate, and raise one KeyFramesChanged at the end. When Looped, the full smooth uses
 * time-shifted clones across the loop seam.
 */
using SeldaVik.Core.Maths;
using System;
using System.Linq;

namespace SeldaVik.Runtime.Timeliner
{
    public class FloatBezierTrack : TrackBase<FloatBezierKeyframe>,ISmoothable
    {
        /// <summary>
        /// Optional display colour; null until something assigns it.
        /// </summary>
        public SharpDX.Color4? ChannelColor = null;

        public float SmoothAmount
        {
            get;set;
        }

        public FloatBezierTrack(Func<Guid> groupId, Func<Guid> trackId, string pname, Func<string> name) : base(groupId, trackId, pname, name)
        {
            // Default smoothing strength, overwritten by every Smooth call.
            SmoothAmount = 0.1f;
        }

        public override Type DataType
        {
            get { return typeof(float); }
        }

        public FloatBezierKeyframe AddKeyFrame(float time, float value)
        {
            if (KeyFrames.Count == 0)
            {
                // Handles are offsets: left (-1, 0) and right (1, 0) sit one time unit either side
                // at the key's own value.
                var keyframe = new FloatBezierKeyframe(time, value, new FloatBezierKnot(-1, 0), new FloatBezierKnot(1, 0));
                AddKeyFrames(keyframe);
                return keyframe;
            }

            // A time equal to the current minimum also lands here, so it is added as another edge
            // key rather than splitting a segment.
            if (time <= this.MinTime())
            {
                var firstKeyFrame = KeyFrames.First();
                var keyframe = new FloatBezierKeyframe(time, value, new FloatBezierKnot(-1, 0), new FloatBezierKnot(1, 0));
                firstKeyFrame.EaseInLinear(keyframe);
                keyframe.EaseOutLinear(firstKeyFrame);
                AddKeyFrames(keyframe);
                return keyframe;
            }
            else if (time > this.MaxTime())
            {
                var lastKeyFrame = KeyFrames.Last();
                var keyframe = new FloatBezierKeyframe(time, value, new FloatBezierKnot(-1, 0), new FloatBezierKnot(1, 0));
                lastKeyFrame.EaseOutLinear(keyframe);
                keyframe.EaseInLinear(lastKeyFrame);
                AddKeyFrames(keyframe);
                return keyframe;
            }

            // Finds the segment to split: keys at 0, 2, 4 and time 3 stop at index 2, so prev is
            // the key at 2 and next the key at 4; time equal to the maximum falls through to this
            // path and yields t = 1.
            var start = 0;
            for (int i = 0; i < KeyFrames.Count; i++)
            {
                if (time <= KeyFrames[i].Time)
                {
                    start = (i - 1);
                    break;
                }
            }
            var prev = KeyFrames[start];
            var next = KeyFrames[start + 1];

            // Handles are relative, so adding each to its keyframe's position gives the absolute
            // control points p1 and p2.
            var p0 = prev.Vector; var p1 = p0 + prev.RightHandle; var p3 = next.Vector; var p2 = p3 + next.LeftHandle;

            float t0 = prev.Time;
            float t1 = next.Time;

            // Maps the insert time into 0..1 over the segment: prev at 2, next at 4 and time 3
            // give t = 0.5.
            var t = time - t0;
            t /= (t1 - t0);

            // First de Casteljau level: points a fraction t along each control polygon edge; the
            // next levels repeat this until one curve point remains.
            var b0 = (1 - t) * p0 + t * p1;
            var b1 = (1 - t) * p1 + t * p2;
            var b2 = (1 - t) * p2 + t * p3;

            var c0 = (1 - t) * b0 + t * b1;
            var c1 = (1 - t) * b1 + t * b2;

            var v0 = (1 - t) * c0 + t * c1;

            //insert new keyframe
            var point = new SharpDX.Vector2(time, v0.Y);
            // The new key's handles are c0 and c1 expressed as offsets from the new point,
            // converted to knots implicitly.
            var nKeyFrame = new FloatBezierKeyframe(time, point.Y, (c0 - point), (c1 - point));
            // Shortens the neighbours' handles to match the split pieces: at t = 0.5 a right
            // handle (1, 0) becomes (0.5, 0).
            prev.RightHandle = b0 - p0;
            next.LeftHandle = (b2 - p3);
            AddKeyFrames(nKeyFrame);
            return nKeyFrame;
        }

        public void Smooth(Keyframe keyFrame, float scale)
        {
            // SmoothAmount is stored even when the track is too short to smooth.
            SmoothAmount = scale;

            if (KeyFrames.Count < 2)
                return;

            var index = this.IndexOf(keyFrame as FloatBezierKeyframe);

            // A keyframe not on this track still raises KeyFramesChanged, with no keyframe
            // altered.
            if (index == -1)
            {
                RaiseKeyFramesChanged();
                return;
            }

            // Suspends updates while handles change, so change processing runs once, after
            // ResumeUpdate.
            SuspendUpdate();

            if (index == 0)
            {
                Smoothers.SmoothFloat(KeyFrames[index], null, KeyFrames[index + 1], scale);

                // An end key has only one neighbour, so its computed tangent is mirrored to the
                // other side to keep both handles in line.
                KeyFrames[index].MirrorRightToLeftTangent();
            }
            else if (index == KeyFrames.Count - 1)
            {
                Smoothers.SmoothFloat(KeyFrames[index], KeyFrames[index - 1], null, scale);

                KeyFrames[index].MirrorLeftToRightTangent();
            }
            else
            {
                Smoothers.SmoothFloat(KeyFrames[index], KeyFrames[index - 1], KeyFrames[index + 1], scale);
            }

            ResumeUpdate();
            RaiseKeyFramesChanged();
        }

        public void Smooth(float scale)
        {
            SmoothAmount = scale;
            if (KeyFrames.Count < 2)
                return;
            SuspendUpdate();
            for (int i = 0; i < KeyFrames.Count; i++)
            {
                if (i == 0)
                {
                    if (Looped)
                    {
                        // Loop seam: with keys at 0, 1, 2, 3 the clone of the key at 2 is moved to
                        // 0 - (3 - 2) = -1 and acts as the previous neighbour; cloning leaves the
                        // real key unmoved.
                        var keyframeB = (FloatBezierKeyframe)KeyFrames[KeyFrames.Count - 2].Clone();
                        keyframeB.Time = KeyFrames[0].Time - (KeyFrames[KeyFrames.Count - 1].Time - keyframeB.Time);
                        Smoothers.SmoothFloat(KeyFrames[i], keyframeB, KeyFrames[i + 1], scale);
                    }
                    else
                    {
                        Smoothers.SmoothFloat(KeyFrames[i], null, KeyFrames[i + 1], scale);
                    }
                }
                else if (i == KeyFrames.Count - 1)
                {
                    if (Looped)
                    {
                        // Mirror case: the clone of the key at 1 is moved to 3 + (1 - 0) = 4 and
                        // acts as the next neighbour of the last key.
                        var keyframeA = (FloatBezierKeyframe)KeyFrames[1].Clone();
                        keyframeA.Time = KeyFrames[i].Time + (keyframeA.Time - KeyFrames[0].Time);
                        Smoothers.SmoothFloat(KeyFrames[i], KeyFrames[i - 1], keyframeA, scale);
                    }
                    else
                    {
                        Smoothers.SmoothFloat(KeyFrames[i], KeyFrames[i - 1], null, scale);
                    }
                }
                else
                {
                    Smoothers.SmoothFloat(KeyFrames[i], KeyFrames[i - 1], KeyFrames[i + 1], scale);
                }
            }

            ResumeUpdate();
            RaiseKeyFramesChanged();
        }
    }
}
