using System;
using System.Collections.Generic;

namespace SeldaVik.Core.DX11.Renderer
{
    /// <summary>
    /// Runs a child's update at once; a child that does not allow multiple updates is updated
    /// once a frame however many parents reach it. A null child is not updated.
    /// </summary>
    public class BasicChildProcessor : IChildProcessor
    {
        private readonly HashSet<object> processed = new HashSet<object>();

        public void BeginFrame()
        {
            processed.Clear();
        }

        public void ProcessChild<T>(T instance, Action updateAction, Boolean allowMultiple)
        {
            if (instance == null)
            {
                return;
            }

            if (allowMultiple || processed.Add(instance))
            {
                updateAction();
            }
        }
    }
}
