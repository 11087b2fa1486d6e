using SeldaVik.Runtime.Scripting;

namespace SeldaVik.API
{
    /// <summary>
    /// The panel that shows the compile errors of the script nodes registered with it.
    /// </summary>
    public interface IErrorPanel
    {
        void RegisterScript(IScriptNodeInstance script);

        void UnRegisterScript(IScriptNodeInstance script);
    }
}
