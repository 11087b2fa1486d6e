namespace SeldaVik.UIKit
{
    /// <summary>
    /// Shows the chosen file; a left press opens the file dialog, and a file chosen there
    /// becomes Path and raises FileChanged. A cancelled dialog changes nothing.
    /// </summary>
    public class FileSelector : UIElementBase
    {
        private readonly IFileDialog dialog;

        public FileSelector(IUIElementBase parent, string name, int x, int y, IFileDialog dialog)
            : base(parent, name, x, y, 150, 20)
        {
            this.dialog = dialog;
            Path = string.Empty;
        }

        public string Path { get; set; }

        public event FileChanged FileChanged;

        public override void OnMouseDown(int x, int y, bool left, bool right)
        {
            if (!left)
                return;
            dialog.ShowDialog((ok, path) =>
            {
                if (!ok)
                    return;
                Path = path;
                FileChanged?.Invoke(this);
            });
        }

        public override void Draw(IFlareUIRenderer renderer)
        {
            renderer.FillRectangle(Bounds);
            renderer.DrawRectangle(Bounds);
            renderer.DrawText(System.IO.Path.GetFileName(Path), Bounds);
        }
    }
}
