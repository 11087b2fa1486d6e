/*
 * Holds a status text and draws it within its bounds. Only an assignment through Text that differs
 * from the current text raises StatusChanged, so the constructor's text raises nothing.
 */
namespace SeldaVik.UIKit
{
    /// <summary>
    /// A label showing a status text; a new text raises StatusChanged.
    /// </summary>
    public class LabelStatus : UIElementBase
    {
        private string text;

        public LabelStatus(IUIElementBase parent, string name, int x, int y, string text)
            : base(parent, name, x, y, 150, 20)
        {
            this.text = text;
        }

        public string Text
        {
            get { return text; }
            set
            {
                // Setting the same text again returns early, so listeners are not called twice for
                // one text.
                if (text == value)
                    return;
                text = value;
                StatusChanged?.Invoke(this);
            }
        }

        public event LabelStatusChangedDelegate StatusChanged;

        public override void Draw(IFlareUIRenderer renderer)
        {
            renderer.DrawText(Text, Bounds);
        }
    }
}
