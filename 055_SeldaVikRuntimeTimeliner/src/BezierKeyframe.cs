/*
 * Keyframes whose value is a struct and which also carry a left and right Bezier handle of the
 * same type. Changing the value or either handle raises the base class's ValueChanged event, so
 * listeners see handle edits as value edits. Clone makes an independent copy. CloneAlias makes a
 * zero-valued key linked back to this one through Parent, which RawParent exposes to code that
 * only knows the base Keyframe.
 */
namespace SeldaVik.Runtime.Timeliner
{
    using System;

    public class BezierKeyframe<TValue> : Keyframe
        where TValue : struct
    {
        /// <summary>
        /// Handles have the same type as the value. BezierTrack.AddKeyFrame starts both handles
        /// equal to the value and then lets smoothing overwrite them.
        /// </summary>
        private TValue leftHandle;
        private TValue rightHandle;
        private TValue currentValue;

        public BezierKeyframe(float time, TValue value, TValue leftHandle, TValue rightHandle)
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
                // Struct Equals compares the stored and incoming values, so assigning an equal
                // value raises no event.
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
                // Unboxing throws InvalidCastException when the object is not a TValue.
                this.Value = (TValue)value;
            }
        }

        public TValue LeftHandle
        {
            get
            {
                return this.leftHandle;
            }

            set
            {
                // There is no separate handle event; a changed handle is reported through
                // ValueChanged, the same way as a changed value.
                if (!this.leftHandle.Equals(value))
                {
                    this.leftHandle = value;
                    this.RaiseValueChanged();
                }
            }
        }

        public TValue RightHandle
        {
            get
            {
                return this.rightHandle;
            }

            set
            {
                if (!this.rightHandle.Equals(value))
                {
                    this.rightHandle = value;
                    this.RaiseValueChanged();
                }
            }
        }

        /// <summary>
        /// Set on aliases made by CloneAlias; Clone does not copy it.
        /// </summary>
        public BezierKeyframe<TValue> Parent { get; set; }

        public override Keyframe Clone()
        {
            // The base constructor gives the copy a fresh UniqueId; the handles, interpolation and
            // ease mode are copied, but Parent is not.
            return new BezierKeyframe<TValue>(
                this.Time,
                this.Value,
                this.leftHandle,
                this.rightHandle)
            {
                Interpolation = this.Interpolation,
                EaseMode = this.EaseMode
            };
        }

        public override Keyframe CloneAlias()
        {
                // The value and both handles start at default(TValue), so the alias holds no
                // offset of its own until one is assigned.
                return new BezierKeyframe<TValue>(
                    this.Time,
                    default(TValue),
                    default(TValue),
                    default(TValue)
                )
                {
                    Interpolation = this.Interpolation,
                    EaseMode = this.EaseMode,
                    Parent = this
                };
        }

        public override Keyframe RawParent
        {
            get
            {
                return this.Parent;
            }
        }
    }
}
