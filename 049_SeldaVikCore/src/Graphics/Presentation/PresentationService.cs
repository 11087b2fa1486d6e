using System.Collections.Generic;

namespace SeldaVik.Core.Graphics.Presentation
{
    /// <summary>
    /// Keeps the attached presentables and presents each of them, in the order attached.
    /// </summary>
    public class PresentationService
    {
        private readonly List<IPresentable> presentables = new List<IPresentable>();

        public void Attach(IPresentable presentable)
        {
            presentables.Add(presentable);
        }

        public void Detach(IPresentable presentable)
        {
            presentables.Remove(presentable);
        }

        public void Present()
        {
            foreach (var presentable in presentables)
                presentable.Present();
        }
    }
}
