/*
 * Adds a keyframe to any supported track by testing the track's kind and data type and casting it
 * to the matching generic track. Bezier tracks are tested first, then temporal Bezier tracks, then
 * plain Track<T>. A null value is replaced with the track's GetLastKeyFrameValue at the given
 * time.
 */
namespace SeldaVik.Runtime.Timeliner
{
    using System;
    using SharpDX;

    public class KeyFrameBuilder
    {
        public Keyframe AddKeyFrame(ITrack track, float t, object value)
        {
            // Order matters: a Bezier float, Vector2 or Vector3 track must be handled here before
            // the plain Track<T> checks below.
            if (track is IBezierTrack)     
            {
                if (track.DataType == typeof(float))
                {
                    var typedTrack = track as BezierTrack<float>;
                    // A non-null value of another type throws InvalidCastException when it is
                    // unboxed.
                    return typedTrack.AddKeyFrame(t, null == value ? typedTrack.GetLastKeyFrameValue(t) : (float)value);
                }
                else if (track.DataType == typeof(Vector2))
                {
                    var typedTrack = track as BezierTrack<Vector2>;
                    return typedTrack.AddKeyFrame(t, null == value ? typedTrack.GetLastKeyFrameValue(t) : (Vector2)value);
                }
                else if (track.DataType == typeof(Vector3))
                {
                    var typedTrack = track as BezierTrack<Vector3>;
                    return typedTrack.AddKeyFrame(t, null == value ? typedTrack.GetLastKeyFrameValue(t) : (Vector3)value);
                }
            }

            // Only float temporal Bezier tracks are handled; other data types fall through to the
            // plain track checks.
            if (track is ITemporalBezierTrack)
            {
                if (track.DataType == typeof(float))
                {
                    var typedTrack = track as TemporalBezierTrack<float>;
                    return typedTrack.AddKeyFrame(t, null == value ? typedTrack.GetLastKeyFrameValue(t) : (float)value);
                }
            }

            // The plain Track<T> types supported are float, bool, string, int, Vector2, Vector3,
            // Quaternion and Color4.
            if (track.DataType == typeof(float))
            {
                var typedTrack = track as Track<float>;
                return typedTrack.AddKeyFrame(t, null == value ? typedTrack.GetLastKeyFrameValue(t) : (float)value);
            }
            else if (track.DataType == typeof(bool))
            {
                var typedTrack = track as Track<bool>;
                return typedTrack.AddKeyFrame(t, null == value ? typedTrack.GetLastKeyFrameValue(t) : (bool)value);
            }
            else if (track.DataType == typeof(string))
            {
                var typedTrack = track as Track<string>;
                return typedTrack.AddKeyFrame(t, null == value ? typedTrack.GetLastKeyFrameValue(t) : (string)value);
            }
            else if (track.DataType == typeof(int))
            {
                var typedTrack = track as Track<int>;
                return typedTrack.AddKeyFrame(t, null == value ? typedTrack.GetLastKeyFrameValue(t) : (int)value);
            }
            else if (track.DataType == typeof(Vector2))
            {
                var typedTrack = track as Track<Vector2>;
                return typedTrack.AddKeyFrame(t, null == value ? typedTrack.GetLastKeyFrameValue(t) : (Vector2)value);
            }
            else if (track.DataType == typeof(Vector3))
            {
                var typedTrack = track as Track<Vector3>;
                return typedTrack.AddKeyFrame(t, null == value ? typedTrack.GetLastKeyFrameValue(t) : (Vector3)value);
            }
            else if (track.DataType == typeof(Quaternion))
            {
                var typedTrack = track as Track<Quaternion>;
                return typedTrack.AddKeyFrame(t, null == value ? typedTrack.GetLastKeyFrameValue(t) : (Quaternion)value);
            }
            else if (track.DataType == typeof(Color4))
            {
                var typedTrack = track as Track<Color4>;
                return typedTrack.AddKeyFrame(t, null == value ? typedTrack.GetLastKeyFrameValue(t) : (Color4)value);
            }
            else
            {
                // Reached for any data type outside the eight listed.
                throw new NotSupportedException();
            }
        }
    }
}
