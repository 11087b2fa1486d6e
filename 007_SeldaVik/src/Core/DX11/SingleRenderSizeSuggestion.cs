/*
 * Supplies one size for every screen index. Setting Size raises RenderSizeChanged only when the
 * new value differs from the stored one.
 */
using SharpDX;
using System;

using System.Runtime.CompilerServices;


namespace SeldaVik.Core.DX11
{
    public class SingleRenderSizeSuggestion : IRenderSizeSuggestion
    {
        Size2 size;

        public Size2 Size
        {
            set
            {
                // Assigning an equal size does nothing, so listeners hear only real changes.
                if (this.size != value)
                {
                    this.size = value;
                    if (this.RenderSizeChanged != null)
                        this.RenderSizeChanged(this, new EventArgs());
                }
            }
        }

        public SingleRenderSizeSuggestion(Size2 defaultSize)
        {
            // The constructor stores the size without raising the event.
            this.size = defaultSize;
        }

        public Size2 GetRenderSize(int screenIndex)
        {
            // The screen index is ignored, so every screen gets the same size.
            return this.size;
        }

        public event EventHandler RenderSizeChanged;
    }
}
