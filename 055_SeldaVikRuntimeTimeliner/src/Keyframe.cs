/*
 * Base class for keyframes. It holds a time, a unique id, an interpolation mode and an ease mode,
 * and raises an event when a property actually changes. Subclasses supply the value, cloning and
 * the parent link, and call RaiseValueChanged when their value changes.
 */
using System;

namespace SeldaVik.Runtime.Timeliner
{
    /*
     * Implements Keyframe functionality.
     * Keyframes can be stored in a Keyframable object.
     */
    public abstract class Keyframe
    {
        /*
         * Keyframe initialisation must be called by inheriting classes.
         * 
         * @param   time   The time associated with the keyframe.
         */
        public Keyframe(float time)
        {
            // Each key gets a new Guid; SetUid can overwrite it later without raising any event.
            uniqueId = Guid.NewGuid();
            Time = time;
            // Defaults for new keys: Linear interpolation with the In ease mode.
            Interpolation = KeyframeInterpolation.Linear;
            EaseMode = KeyFrameEaseMode.In;
        }

        //Duplicates the keyframe. 
        public abstract Keyframe Clone();
        public abstract Keyframe CloneAlias();//just a copy of the Property
        //return the parent of the keyframe
        public abstract Keyframe RawParent { get; }


        /// <summary>
        /// Untyped access to the subclass's value for code that does not know TValue.
        /// </summary>
        public abstract object RawValue { get; set; }

        protected float time;
        public virtual float Time
        {
            get { return time; }
            set
            {
                // Events fire only when the new time differs from the current one.
                if (time != value)
                {
                    time = value;
                    RaiseTimeChanged();
                }
            }
        }

        protected void RaiseTimeChanged()
        {
            if (TimeChanged != null)
                TimeChanged(this, new EventArgs());
        }

        public event EventHandler TimeChanged;

        public event EventHandler ValueChanged;

        protected void RaiseValueChanged()
        {
            if (ValueChanged != null)
                ValueChanged(this, new EventArgs());
        }

        public void SetUid(Guid uniqueId)
        {
            this.uniqueId = uniqueId;
        }

        public Guid UniqueId
        {
            get { return uniqueId; }
        }

        Guid uniqueId;

        private KeyframeInterpolation interpolation;
        public KeyframeInterpolation Interpolation
        {
            get { return interpolation; }
            set
            {
                if (interpolation != value)
                {
                    interpolation = value;
                    if (InterpolationChanged != null)
                        InterpolationChanged(this, new EventArgs());
                }
            }
        }

        private KeyFrameEaseMode ease;
        public KeyFrameEaseMode EaseMode
        {
            get { return ease; }
            set
            {
                if (ease != value)
                {
                    ease = value;
                    // Changing the ease mode raises InterpolationChanged too; there is no separate
                    // ease event.
                    if (InterpolationChanged != null)
                        InterpolationChanged(this, new EventArgs());
                }
            }
        }

        public event EventHandler InterpolationChanged;
    }
}
