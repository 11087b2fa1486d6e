/*
 * Generic keyframe holding a value of any type, which may be a reference type or null, with an
 * optional Parent key for aliases. Value changes raise ValueChanged only when the value actually
 * differs.
 */
namespace SeldaVik.Runtime.Timeliner
{
    using System;

    public class Keyframe<TValue> : Keyframe
    {
        private TValue currentValue;

        public Keyframe(float time, TValue value)
            : base(time)
        {
            // Assigning through the property means a non-default value raises ValueChanged, but no
            // handler can be attached yet.
            this.Value = value;
        }

        public TValue Value
        {
            get
            {
                return this.currentValue;
            }

            set
            {
                // object.Equals handles null on either side, so assigning null to a key that
                // already holds null raises no event.
                if (!object.Equals(this.currentValue, value))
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
                this.Value = (TValue)value;
            }
        }

        public Keyframe<TValue> Parent { get; set; }

        public override Keyframe Clone()
        {
            // The copy gets a new UniqueId and no Parent.
            return new Keyframe<TValue>(this.Time, this.Value) { Interpolation = this.Interpolation, EaseMode = this.EaseMode };
        }

        public override Keyframe CloneAlias()
        {
            // The alias starts at default(TValue), so the AbsoluteValue extensions return the
            // parent's value until an offset is set.
            return new Keyframe<TValue>(this.Time, default(TValue)) { Interpolation = this.Interpolation, EaseMode = this.EaseMode, Parent = this };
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
