using System;
using System.Collections.Generic;

namespace SeldaVik.Core.Input
{
    /// <summary>
    /// Holds every output window the project opens, in the order they were attached, and tells
    /// listeners of each new one.
    /// </summary>
    public class OutputWindowCollector
    {
        private readonly List<FlareControl> controls = new List<FlareControl>();

        public IReadOnlyList<FlareControl> AllControls => controls;

        public event EventHandler<FlareControl> OutputWindowAttached;

        public void AttachOutputWindow(FlareControl control)
        {
            controls.Add(control);
            OutputWindowAttached?.Invoke(this, control);
        }
    }
}
