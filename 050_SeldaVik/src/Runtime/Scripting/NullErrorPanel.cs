using SeldaVik.API;

namespace SeldaVik.Runtime.Scripting
{
    /// <summary>
    /// The player's error panel: it shows nothing, so the script nodes registered with it are not kept.
    /// </summary>
    public class NullErrorPanel : IErrorPanel
    {
        public void RegisterScript(IScriptNodeInstance script)
        {
        }

        public void UnRegisterScript(IScriptNodeInstance script)
        {
        }
    }
}
