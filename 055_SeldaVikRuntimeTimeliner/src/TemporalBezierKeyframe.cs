/*
 * Stores one keyframe of a value-type track together with its two Bezier handles. Setting the
 * value or either handle raises the base change notification, but only when the new value differs.
 * RawValue and RawParent expose the value and parent untyped through the Keyframe base. Clone and
 * CloneAlias make copies; the alias points back at its source through Parent.
 */
namespace SeldaVik.Runtime.Timeliner
{
    using System;

    /// <summary>
    /// A keyframe holding a value and two handles placed in time as well as in value. The handles
    /// are absolute (time, value) positions, not offsets from the key.
    /// </summary>
    public class TemporalBezierKeyframe<TValue> : Keyframe
        where TValue : struct
    {
        private BezierKnot<TValue> leftHandle;
        private BezierKnot<TValue> rightHandle;
        private TValue currentValue;

        public TemporalBezierKeyframe(float time, TValue value, BezierKnot<TValue> leftHandle, BezierKnot<TValue> rightHandle)
            : base(time)
        {
            this.currentValue = value;
            this.leftHandle = leftHandle;
            this.rightHandle = rightHandle;
        }

        public TValue Value
        {
            get
            {
                return this.currentValue;
            }

            set
            {
                // The Equals check keeps ValueChanged from firing when the same value is assigned
                // again.
                if (!this.currentValue.Equals(value))
                {
                    this.currentValue = value;
                    this.RaiseValueChanged();
                }
            }
        }

        public override object RawValue
        {
            get
            {
                return this.Value;
            }

            set
            {
                // The unboxing cast throws if value is null or is not a boxed TValue.
                this.Value = (TValue)value;
            }
        }

        public BezierKnot<TValue> LeftHandle
        {
            get
            {
                return this.leftHandle;
            }

            set
            {
                // The handle is compared with the operator defined for BezierKnot<TValue>, and an
                // unchanged handle raises nothing.
                if (this.leftHandle != value)
                {
                    this.leftHandle = value;
                    this.RaiseValueChanged();
                }
            }
        }

        public BezierKnot<TValue> RightHandle
        {
            get
            {
                return this.rightHandle;
            }

            set
            {
                if (this.rightHandle != value)
                {
                    this.rightHandle = value;
                    this.RaiseValueChanged();
                }
            }
        }

        public TemporalBezierKeyframe<TValue> Parent { get; set; }

        /// <summary>
        /// The copy keeps time, value, both handles, interpolation and ease mode. Parent is not
        /// copied, so a clone of an alias has no Parent.
        /// </summary>
        public override Keyframe Clone()
        {
            return new TemporalBezierKeyframe<TValue>(
                this.Time,
                this.Value,
                this.leftHandle,
                this.rightHandle)
            {
                Interpolation = this.Interpolation,
                EaseMode = this.EaseMode
            };
        }

        /// <summary>
        /// The alias keeps time, interpolation and ease mode; its value and handles start at
        /// default(TValue), placed at the key's time.
        /// </summary>
        public override Keyframe CloneAlias()
        {
            return new TemporalBezierKeyframe<TValue>(
                this.Time,
                default(TValue),
                new BezierKnot<TValue>(this.Time, default(TValue)),
                new BezierKnot<TValue>(this.Time, default(TValue)))
            {
                // Parent links the alias to this key, and RawParent reports that link through the
                // untyped base.
                Interpolation = this.Interpolation,
                EaseMode = this.EaseMode,
                Parent = this
            };
        }

        /// <summary>
        /// Null unless Parent was set, as CloneAlias does.
        /// </summary>
        public override Keyframe RawParent
        {
            get
            {
                return this.Parent;
            }
        }
    }
}
