/*
 * Lays out sliders in a grid and treats them as one control with a shared range and a single
 * change event. CreateControl gives each slider its grid index as UserData, the group's current
 * range and a handler that forwards its changes to ValueChanged. The MinValue and MaxValue setters
 * store the value and push it to every slider already in controls.
 */
using System;
namespace SeldaVik.UIKit
{
    public class SliderGroup : AbstractGridControl<Slider>
    {
        public float MaxValue
        {
            get { return maxval; }
            set
            {
                maxval = value;
                foreach (var item in controls)
                {
                    item.MaxValue = maxval;
                }
            }
        }

        public float MinValue
        {
            get { return minval; }
            set
            {
                minval = value;
                foreach (var item in controls)
                {
                    item.MinValue = minval;
                }
            }
        }

        public SliderGroup(IUIElementBase parent, string name, int x, int y, int countx, int county)
            : base(parent, name, x, y, countx, county)
        {
            // If the base constructor already made sliders, they got the fields' default range of
            // 0 to 0, and these setters replace it with 0 to 1.
            MinValue = 0f;
            MaxValue = 1f;
        }

        public void SetSlider(int index, float value)
        {
            controls[index].SetValue(value);
        }

        public void SetSliders(float value)
        {
            // Uses SetNormalizedValue, whereas SetSlider calls SetValue.
            controls.ForEach(s => s.SetNormalizedValue(value));
        }

        public void SetDigitCount(int digitcount)
        {
            controls.ForEach(s => s.DigitCount = digitcount);
        }

        float minval;
        float maxval;
        SliderValueChanged cx;
        public event SliderValueChanged ValueChanged
        {
            add
            {
                SliderValueChanged ox;
                SliderValueChanged newValue;
                // Builds the new delegate list and stores it only if the field is unchanged,
                // retrying otherwise, so concurrent subscriptions are not lost.
                do
                {
                    ox = this.cx;
                    newValue = (SliderValueChanged)Delegate.Combine(ox, value);
                } while (System.Threading.Interlocked.CompareExchange<SliderValueChanged>(ref this.cx, newValue, ox) != ox);
            }
            remove
            {
                SliderValueChanged ox;
                SliderValueChanged newValue;
                do
                {
                    ox = this.cx;
                    newValue = (SliderValueChanged)Delegate.Remove(ox, value);
                } while (System.Threading.Interlocked.CompareExchange<SliderValueChanged>(ref this.cx, newValue, ox) != ox);

            }
        }

        protected override Slider CreateControl(int x,int y,int index)
        {
            var tb = new Slider(this, "", x, y, 0.5f);
            // The event passes only the slider, so subscribers read UserData to learn its grid
            // index.
            tb.UserData = index;
            tb.ValueChanged += tb_ValueChanged;
            tb.MinValue = MinValue;
            tb.MaxValue = MaxValue;
            return tb;
        }

        private void tb_ValueChanged(Slider slider)
        {
            // With no subscribers, cx is null and calling it would throw.
            if (cx != null)
            {
                cx(slider);
            }
        }
    }
}
