/*
 * Declares a node that is handed a native handle through AssignControl.
 */
using System;

namespace SeldaVik.API
{
    public interface IPreviewNodeInstance
    {
        void AssignControl(IntPtr handle);
    }
}
