/*
 * Models a keyframe on a float Bezier curve: a time and value plus a left and a right handle, each
 * stored as an offset from the keyframe. FloatBezierKnot is an immutable time/value pair that
 * converts implicitly to and from SharpDX Vector2, so track code can do handle arithmetic with
 * vectors and assign the result back. The keyframe's setters raise the base class change events
 * only when a value really differs, and the Absolute properties add handle offsets to the
 * keyframe's own time and value for curve evaluation. Clone makes an independent copy; CloneAlias
 * makes a zero-valued copy linked back to its source through Parent.
 */
using SharpDX;
using System;

namespace SeldaVik.Runtime.Timeliner
{
    /// <summary>
    /// Immutable: both fields are readonly, so a knot can be shared between keyframes without one
    /// edit affecting another.
    /// </summary>
    public sealed class FloatBezierKnot
    {
        private readonly float time;
        private readonly float value;

        public FloatBezierKnot(float time, float value)
        {
            this.time = time;
            this.value = value;
        }

        public float Time
        {
            get
            {
                return time;
            }
        }

        public float Value
        {
            get
            {
                return value;
            }
        }

        public FloatBezierKnot Clone()
        {
            return new FloatBezierKnot(time, value);
        }

        /// <summary>
        /// Lets knots take part in Vector2 math: a knot (1, 0) becomes Vector2(1, 0), and Vector2
        /// results assigned to a handle become knots again.
        /// </summary>
        public static implicit operator Vector2(FloatBezierKnot knot)
        {
            return new Vector2(knot.time, knot .value);
        }

        public static implicit operator FloatBezierKnot(Vector2 v)
        {
            return new FloatBezierKnot(v.X, v.Y);
        }
    }

    /// <summary>
    /// Keyframe
    /// </summary>
    public class FloatBezierKeyframe : Keyframe
    {
        FloatBezierKnot leftHandle;
        FloatBezierKnot rightHandle;

        float currentValue;
        bool noInterpolation;

        public float Value
        {
            get { return currentValue; }
            set
            {
                // Exact float comparison; any difference, however small, raises ValueChanged.
                if (currentValue != value)
                {
                    currentValue = value;
                    RaiseValueChanged();
                }
            }
        }

        public bool NoInterpolation
        {
            get { return noInterpolation; }
            set
            {
                if (noInterpolation != value)
                {
                    noInterpolation = value;
                    RaiseValueChanged();
                }
            }
        }

        public override object RawValue
        {
            get
            {
                return Value;
            }
            set
            {
                // Unboxing needs a boxed float; a boxed double or int throws InvalidCastException.
                Value = (float)value;
            }
        }

        public override float Time
        {
            get
            {
                return base.Time;
            }
            set
            {
                // Writes the inherited time field directly and raises RaiseTimeChanged only on a
                // real change.
                if (time != value)
                {
                    time = value;
                    RaiseTimeChanged();
                }
            }
        }

        /// <summary>
        /// Example: time 2, value 5 and right handle (1, 0.5) give RightHandleAbsoluteTime 3 and
        /// RightHandleAbsoluteValue 5.5.
        /// </summary>
        public float LeftHandleAbsoluteTime => time + leftHandle.Time;
        public float RightHandleAbsoluteTime => time + rightHandle.Time;
        public float LeftHandleAbsoluteValue => currentValue + leftHandle.Value;
        public float RightHandleAbsoluteValue => currentValue + rightHandle.Value;

        public Vector2 Vector => new Vector2(time, currentValue);
        public FloatBezierKnot LeftHandle
        {
            get { return leftHandle; }
            set
            {
                // FloatBezierKnot does not override Equals, so this compares references: a new
                // knot with the same numbers still counts as a change and raises ValueChanged.
                if (!leftHandle.Equals(value))
                {
                    leftHandle = value;
                    RaiseValueChanged();
                }
            }
        }

        public FloatBezierKnot RightHandle
        {
            get { return rightHandle; }
            set
            {
                if (!rightHandle.Equals(value))
                {
                    rightHandle = value;
                    RaiseValueChanged();
                }
            }
        }

        /// <summary>
        /// Set by CloneAlias to point at the keyframe the alias was made from.
        /// </summary>
        public FloatBezierKeyframe Parent { get; set; }

        /// <summary>
        /// Handles are stored as given, not copied, which is harmless because knots are immutable.
        /// </summary>
        public FloatBezierKeyframe(float time, float value, FloatBezierKnot leftHandle, FloatBezierKnot rightHandle) : base(time)
        {
            this.currentValue = value;
            this.leftHandle = leftHandle;
            this.rightHandle = rightHandle;
        }

        /// <summary>
        /// Copies noInterpolation without raising ValueChanged, and the interpolation and ease
        /// mode. Parent is not copied.
        /// </summary>
        public override Keyframe Clone()
        {
            var k = new FloatBezierKeyframe(Time, Value, leftHandle.Clone(), rightHandle.Clone());
            // Writing the field on the fresh copy keeps the clone from raising ValueChanged.
            k.noInterpolation = noInterpolation;
            k.Interpolation = Interpolation;
            k.EaseMode = EaseMode;
            return k;
        }

        public override Keyframe CloneAlias()
        {
            // The alias carries time, handles and modes but a value of zero, and keeps its source
            // in Parent.
            var k = new FloatBezierKeyframe(Time, 0, leftHandle.Clone(), rightHandle.Clone());
            k.noInterpolation = noInterpolation;
            k.Interpolation = Interpolation;
            k.EaseMode = EaseMode;
            k.Parent = this;
            return k;
        }

        /// <summary>
        /// Exposes Parent through the base Keyframe type.
        /// </summary>
        public override Keyframe RawParent => Parent;
    }
}
