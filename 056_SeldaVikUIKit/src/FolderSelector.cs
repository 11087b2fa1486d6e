namespace SeldaVik.UIKit
{
    /// <summary>
    /// Shows the chosen folder; a left press opens the folder dialog, and a folder chosen there
    /// becomes Path and raises FolderChanged. A cancelled dialog changes nothing.
    /// </summary>
    public class FolderSelector : UIElementBase
    {
        private readonly IFolderDialog dialog;

        public FolderSelector(IUIElementBase parent, string name, int x, int y, IFolderDialog dialog)
            : base(parent, name, x, y, 150, 20)
        {
            this.dialog = dialog;
            Path = string.Empty;
        }

        public string Path { get; set; }

        public event FolderChanged FolderChanged;

        public override void OnMouseDown(int x, int y, bool left, bool right)
        {
            if (!left)
                return;
            dialog.ShowDialog((ok, path) =>
            {
                if (!ok)
                    return;
                Path = path;
                FolderChanged?.Invoke(this);
            });
        }

        public override void Draw(IFlareUIRenderer renderer)
        {
            renderer.FillRectangle(Bounds);
            renderer.DrawRectangle(Bounds);
            renderer.DrawText(Path, Bounds);
        }
    }
}
