using System;

namespace SeldaVik.Core
{
    /// <summary>
    /// Runs the given action when disposed, once; later calls do nothing.
    /// </summary>
    public sealed class DelegateDisposable : IDisposable
    {
        private Action disposeAction;

        public DelegateDisposable(Action disposeAction)
        {
            this.disposeAction = disposeAction;
        }

        public void Dispose()
        {
            var action = disposeAction;
            disposeAction = null;
            action?.Invoke();
        }
    }
}
