using System;

namespace SeldaVik.UIKit
{
    /// <summary>
    /// What FileSelector and FolderSelector share: shows the chosen path; a left press opens the
    /// dialog, and a path chosen there becomes Path and raises the selector's change event. A
    /// cancelled dialog changes nothing.
    /// </summary>
    public abstract class PathSelector : UIElementBase
    {
        private readonly Action<Action<bool, string>> showDialog;

        protected PathSelector(IUIElementBase parent, string name, int x, int y, Action<Action<bool, string>> showDialog)
            : base(parent, name, x, y, 150, 20)
        {
            this.showDialog = showDialog;
            Path = string.Empty;
        }

        public string Path { get; set; }

        /// <summary>
        /// The text shown for Path.
        /// </summary>
        protected virtual string DisplayedPath => Path;

        protected abstract void OnPathChanged();

        public override void OnMouseDown(int x, int y, bool left, bool right)
        {
            if (!left)
                return;
            showDialog((ok, path) =>
            {
                if (!ok)
                    return;
                Path = path;
                OnPathChanged();
            });
        }

        public override void Draw(IFlareUIRenderer renderer)
        {
            renderer.FillRectangle(Bounds);
            renderer.DrawRectangle(Bounds);
            renderer.DrawText(DisplayedPath, Bounds);
        }
    }
}
