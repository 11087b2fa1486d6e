using System;

namespace SeldaVik.UIKit
{
    /// <summary>
    /// What Slider and VSlider share: a value between MinValue and MaxValue, kept as a 0..1
    /// position so a new range moves the value with it. Pressing the left button sets the value
    /// from where the press is along the slider, and dragging follows the mouse; each change made
    /// by the mouse raises the slider's ValueChanged. SetValue and SetNormalizedValue raise nothing.
    /// </summary>
    public abstract class SliderBase : UIElementBase
    {
        private float normalized;
        private bool dragging;

        protected SliderBase(IUIElementBase parent, string name, int x, int y, int w, int h, float defaultvalue)
            : base(parent, name, x, y, w, h)
        {
            MinValue = 0f;
            MaxValue = 1f;
            SetValue(defaultvalue);
        }

        public float MinValue { get; set; }

        public float MaxValue { get; set; }

        public float Value => MinValue + normalized * (MaxValue - MinValue);

        public float NormalizedValue => normalized;

        public void SetValue(float value)
        {
            SetNormalizedValue((value - MinValue) / (MaxValue - MinValue));
        }

        public void SetNormalizedValue(float value)
        {
            normalized = Math.Max(0f, Math.Min(1f, value));
        }

        /// <summary>
        /// The 0..1 position of the mouse along the slider (in its parent's coordinates).
        /// </summary>
        protected abstract float NormalizedAt(int x, int y);

        protected abstract void OnValueChanged();

        private void SetFromMouse(int x, int y)
        {
            SetNormalizedValue(NormalizedAt(x, y));
            OnValueChanged();
        }

        public override void OnMouseDown(int x, int y, bool left, bool right)
        {
            if (!left)
                return;
            dragging = true;
            SetFromMouse(x, y);
        }

        public override void OnMouseMove(int x, int y, bool left, bool right)
        {
            if (dragging && left)
                SetFromMouse(x, y);
        }

        public override void OnMouseUp(int x, int y, bool left, bool right)
        {
            dragging = false;
        }
    }
}
