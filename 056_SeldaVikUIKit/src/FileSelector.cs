namespace SeldaVik.UIKit
{
    /// <summary>
    /// Shows the chosen file's name; a left press opens the file dialog, and a file chosen there
    /// becomes Path and raises FileChanged (see PathSelector).
    /// </summary>
    public class FileSelector : PathSelector
    {
        public FileSelector(IUIElementBase parent, string name, int x, int y, IFileDialog dialog)
            : base(parent, name, x, y, completed => dialog.ShowDialog(completed))
        {
        }

        public event FileChanged FileChanged;

        protected override string DisplayedPath => System.IO.Path.GetFileName(Path);

        protected override void OnPathChanged()
        {
            FileChanged?.Invoke(this);
        }
    }
}
