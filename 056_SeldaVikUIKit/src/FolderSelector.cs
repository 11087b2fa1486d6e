namespace SeldaVik.UIKit
{
    /// <summary>
    /// Shows the chosen folder; a left press opens the folder dialog, and a folder chosen there
    /// becomes Path and raises FolderChanged (see PathSelector).
    /// </summary>
    public class FolderSelector : PathSelector
    {
        public FolderSelector(IUIElementBase parent, string name, int x, int y, IFolderDialog dialog)
            : base(parent, name, x, y, completed => dialog.ShowDialog(completed))
        {
        }

        public event FolderChanged FolderChanged;

        protected override void OnPathChanged()
        {
            FolderChanged?.Invoke(this);
        }
    }
}
