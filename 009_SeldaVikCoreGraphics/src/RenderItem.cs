/*
 * Wraps a render callback that takes an object and RenderSettings. Construction rejects a null
 * callback, and Null supplies an item that does nothing.
 */
using System;

namespace SeldaVik.Core.Graphics
{
    public class RenderItem
    {
        public readonly Action<object, RenderSettings> RenderAction;

        public RenderItem(Action<object, RenderSettings> renderAction)
        {
            if (renderAction == null) throw new ArgumentNullException("renderAction");
            RenderAction = renderAction;
        }

        public static RenderItem Null
        {
            // Each read creates a new instance, so two reads never return the same reference.
            get { return new RenderItem((c, s) => { }); }
        }
    }
}
