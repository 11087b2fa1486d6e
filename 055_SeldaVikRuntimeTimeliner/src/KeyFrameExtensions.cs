/*
 * Extension helpers for keyframes. They decide whether a key's interpolation supports easing, and
 * they measure, mirror and straighten Bezier handles. For alias keys they add the parent's value
 * to the stored offset.
 */
namespace SeldaVik.Runtime.Timeliner
{
    using SharpDX;

    public static class KeyFrameExtensions
    {
        /// <summary>
        /// Easing applies to every interpolation mode except PreviousValue, Point, SmoothStep and
        /// SmootherStep.
        /// </summary>
        public static bool CanEase(this Keyframe keyframe)
        {
            return keyframe.Interpolation != KeyframeInterpolation.PreviousValue
                && keyframe.Interpolation != KeyframeInterpolation.Point
                && keyframe.Interpolation != KeyframeInterpolation.SmoothStep
                && keyframe.Interpolation != KeyframeInterpolation.SmootherStep;
        }

        public static float LengthToKnot(this TemporalBezierKeyframe<float> keyFrame, BezierKnot<float> knot)
        {
            // Distance is measured in the plane with time on X and value on Y, so both axes count
            // equally.
            return Vector2.Distance(new Vector2(keyFrame.Time, keyFrame.Value), new Vector2(knot.Time, knot.Value));
        }

        public static Vector2 DirectionToKnot(this TemporalBezierKeyframe<float> keyFrame, BezierKnot<float> knot)
        {
            return Vector2.Normalize(new Vector2(knot.Time, knot.Value) - new Vector2(keyFrame.Time, keyFrame.Value));
        }

        public static float LeftLengthToKnot(this TemporalBezierKeyframe<float> keyFrame)
        {
            return LengthToKnot(keyFrame, keyFrame.LeftHandle);
        }

        public static float RightLengthToKnot(this TemporalBezierKeyframe<float> keyFrame)
        {
            return LengthToKnot(keyFrame, keyFrame.RightHandle);
        }

        public static Vector2 LeftDirectionToKnot(this TemporalBezierKeyframe<float> keyFrame)
        {
            return DirectionToKnot(keyFrame, keyFrame.LeftHandle);
        }

        public static Vector2 RightDirectionToKnot(this TemporalBezierKeyframe<float> keyFrame)
        {
            return DirectionToKnot(keyFrame, keyFrame.RightHandle);
        }

        /// <summary>
        /// The right handle is placed opposite the left one at the same distance. For a key at (2,
        /// 5) with its left handle at (1, 4), the direction is about (-0.707, -0.707) and the
        /// length about 1.414, which puts the right handle at (3, 6).
        /// </summary>
        public static void MirrorLeftToRightTangent(this TemporalBezierKeyframe<float> keyFrame)
        {
            var direction = LeftDirectionToKnot(keyFrame);
            var newDirection = -direction;
            var length = LeftLengthToKnot(keyFrame);
            newDirection *= length;
            keyFrame.RightHandle = new BezierKnot<float>(keyFrame.Time + newDirection.X, keyFrame.Value + newDirection.Y);
        }

        public static void MirrorRightToLeftTangent(this TemporalBezierKeyframe<float> keyFrame)
        {
            var direction = RightDirectionToKnot(keyFrame);
            var newDirection = -direction;
            var length = RightLengthToKnot(keyFrame);
            newDirection *= length;
            keyFrame.LeftHandle = new BezierKnot<float>(keyFrame.Time + newDirection.X, keyFrame.Value + newDirection.Y);
        }

        /// <summary>
        /// Float Bezier handles are offsets from their key, so mirroring negates the offset.
        /// </summary>
        public static void MirrorLeftToRightTangent(this FloatBezierKeyframe keyFrame)
        {
            // Left offset (-1, 2) becomes right offset (1, -2).
            keyFrame.RightHandle = -(Vector2)keyFrame.LeftHandle;
        }

        public static void MirrorRightToLeftTangent(this FloatBezierKeyframe keyFrame)
        {
            keyFrame.LeftHandle = -(Vector2)keyFrame.RightHandle;
        }

        /// <summary>
        /// Points the left handle a third of the way towards the other key, so the segment
        /// between them runs straight.
        /// </summary>
        public static void EaseInLinear(this FloatBezierKeyframe keyFrame, FloatBezierKeyframe other)
        {
            // For a key at (0, 0) and the other key at (3, 6), the left handle offset becomes (1,
            // 2).
            keyFrame.LeftHandle = (other.Vector - keyFrame.Vector) / 3.0f;
        }

        public static void EaseOutLinear(this FloatBezierKeyframe keyFrame, FloatBezierKeyframe other)
        {
            keyFrame.RightHandle = (other.Vector - keyFrame.Vector) / 3.0f;
        }

        public static float AbsoluteValue(this Keyframe<float> keyframe)
        {
            // An alias key stores an offset from its parent. A parent value of 5 and an alias
            // value of 2 give 7. Only one level of parent is added; the parent's own Parent is not
            // followed.
            return keyframe.Parent == null ? keyframe.Value : keyframe.Value + keyframe.Parent.Value;
        }

        public static Vector2 AbsoluteValue(this Keyframe<Vector2> keyframe)
        {
            return keyframe.Parent == null ? keyframe.Value : keyframe.Value + keyframe.Parent.Value;
        }

        public static Vector3 AbsoluteValue(this Keyframe<Vector3> keyframe)
        {
            return keyframe.Parent == null ? keyframe.Value : keyframe.Value + keyframe.Parent.Value;
        }

        public static Vector4 AbsoluteValue(this Keyframe<Vector4> keyframe)
        {
            return keyframe.Parent == null ? keyframe.Value : keyframe.Value + keyframe.Parent.Value;
        }

        public static Color4 AbsoluteValue(this Keyframe<Color4> keyframe)
        {
            return keyframe.Parent == null ? keyframe.Value : keyframe.Value + keyframe.Parent.Value;
        }
    }
}
