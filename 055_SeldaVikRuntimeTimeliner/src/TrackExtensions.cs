/*
 * Reads and navigates a track's keyframes on the assumption that they are ordered by ascending
 * Time. This gives the held value at a time, the first and last key times, a time mapped by play
 * mode, neighbour keys with wrap-around, and edge keys outside the keyed span. An empty track
 * yields default values or 0 in most methods, and CheckEdgeCase throws on it.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace SeldaVik.Runtime.Timeliner
{
    public static class TrackExtensions
    {
        /// <summary>
        /// Gets the last key frame value.
        /// </summary>
        /// <param name="track">The track.</param>
        /// <param name="time">The time.</param>
        public static T GetLastKeyFrameValue<T>(this Track<T> track, float time)
        {
            if (track.KeyFrames.Count > 0)
            {
                // Times at or before the first key hold that key's value.
                if (time <= track.KeyFrames[0].Time)
                {
                    return track.KeyFrames[0].Value;
                }

                // Scans from the latest key back and returns the first key strictly earlier than
                // time; for example, with keys at 0, 1 and 2, time 1.5 gives key 1, while time
                // exactly 1 gives key 0.
                foreach (var kf in track.KeyFrames.Reverse())
                {
                    if (time > kf.Time)
                    {
                        return kf.Value;
                    }
                }
            }
            return default(T);
        }

        /// <summary>
        /// Uses the same lookup as the Track overload, for bezier tracks of value types.
        /// </summary>
        public static T GetLastKeyFrameValue<T>(this BezierTrack<T> track, float time) where T:struct
        {
            if (track.KeyFrames.Count > 0)
            {
                if (time <= track.KeyFrames[0].Time)
                {
                    return track.KeyFrames[0].Value;
                }

                foreach (var kf in track.KeyFrames.Reverse())
                {
                    if (time > kf.Time)
                    {
                        return kf.Value;
                    }
                }
            }
            return default(T);
        }
        /// <summary>
        /// Uses the same lookup again, for temporal bezier tracks.
        /// </summary>
        public static T GetLastKeyFrameValue<T>(this TemporalBezierTrack<T> track, float time) where T : struct
        {
            if (track.KeyFrames.Count > 0)
            {
                if (time <= track.KeyFrames[0].Time)
                {
                    return track.KeyFrames[0].Value;
                }

                foreach (var kf in track.KeyFrames.Reverse())
                {
                    if (time > kf.Time)
                    {
                        return kf.Value;
                    }
                }
            }
            return default(T);
        }


        public static float MinTime(this ITrack track)
        {
            // Index 0 is the earliest key only because the list is sorted; an empty track reports
            // 0.
            return track.RawKeyFrames.Count > 0 ? track.RawKeyFrames[0].Time : 0;
        }

        public static float MaxTime(this ITrack track)
        {
            return track.RawKeyFrames.Count > 0 ? track.RawKeyFrames[track.RawKeyFrames.Count - 1].Time : 0;
        }

        /// <summary>
        /// Maps a time onto the track's keyed range by play mode. Once leaves it as it is; Loop
        /// wraps it into [first key, last key); PingPong runs it forth and back. For example, keys
        /// at 0 and 2 with time 3 give 1 in Loop and 1 in PingPong, and time 5 gives 1 and 1.
        /// </summary>
        public static float GetSamplingTime(this ITrack track, float time, PlayMode playMode)
        {
            var min = track.MinTime();
            var length = track.MaxTime() - min;
            // With a single key or keys at one time, length is 0, and the time is returned
            // unchanged to avoid taking a modulo by zero.
            if (playMode == PlayMode.Once || length <= 0)
                return time;

            var t = (time - min) % length;
            // C# % keeps the sign of the dividend, so times before the first key are shifted up
            // into the range.
            if (t < 0)
                t += length;

            if (playMode == PlayMode.PingPong)
            {
                // Wraps over a double-length cycle and mirrors the second half, so the keyed span
                // is run forwards and then backwards.
                var t2 = (time - min) % (2 * length);
                if (t2 < 0)
                    t2 += 2 * length;
                t = t2 > length ? 2 * length - t2 : t2;
            }
            return min + t;
        }

        public static IEnumerable<ITrack> GetTracks<T>(this TrackGroup group)
        {
            // Matches the exact type only, so tracks whose DataType derives from T are not
            // returned.
            return group.Tracks.Where(t => t.DataType == typeof(T));
        }

        public static Keyframe Next(this ITrack track, Keyframe current)
        {
            int index = -1;
            var kfs = track.RawKeyFrames;
            // The scan does not stop at the first match, so if current appears twice, the last
            // index wins.
            for (int i = 0; i < kfs.Count; i++)
            {
                if (kfs[i] == current)
                    index = i;
            }
            if (index > -1)
            {
                index++;
                // Stepping past the last key wraps to index 0.
                index = index >= kfs.Count ? 0 : index;
            }

            return kfs[index];
        }
        public static Keyframe Previous(this ITrack track, Keyframe current)
        {
            int index = -1;
            var kfs = track.RawKeyFrames;
            for (int i = 0; i < kfs.Count; i++)
            {
                if (kfs[i] == current)
                    index = i;
            }
            if (index > -1)
            {
                index--;
                // Stepping before the first key wraps to the last key.
                index = index < 0 ? kfs.Count - 1 : index;
            }

            return kfs[index];
        }



        public static TKeyFrame CheckEdgeCase<TKeyFrame>(this TrackBase<TKeyFrame> track, float time) where TKeyFrame : Keyframe
        {
            var kfs = track.KeyFrames;
            if (kfs.Count == 0)
                throw new InvalidOperationException("No keyframes in that track");

            // A single key is returned for any time, and a time before the first key clamps to it.
            if (time < kfs[0].Time || kfs.Count == 1)
            {
                return kfs[0];
            }
            else if (time > kfs[kfs.Count - 1].Time)
            {
                return kfs[kfs.Count - 1];
            }
            // Null tells the caller that time lies within the keyed span, so it must find the keys
            // around that time itself.
            return null;
        }

        public static void AddKeyFrame(this ITrack track, Keyframe kf)
        {
            track.AddKeyFrames(kf);
        }

        public static int IndexOf<TKeyFrame>(this TrackBase<TKeyFrame> track, TKeyFrame kf) where TKeyFrame : Keyframe
        {
            var kfs = track.KeyFrames;
            for (int i = 0; i < kfs.Count; i++)
            {
                var key = kfs[i];
                // Keys are matched with ==, and -1 means no match.
                if (key == kf)
                {
                    return i;
                }
            }
            return -1;
        }

        public static bool HasKeyframeAtTime(this ITrack track, float time)
        {
            for (int i = 0; i < track.RawKeyFrames.Count; i++)
            {
                // Uses exact float equality, so a time that differs by a rounding error does not
                // match.
                if (track.RawKeyFrames[i].Time == time)
                    return true;
            }
            return false;
        }
    }
}
