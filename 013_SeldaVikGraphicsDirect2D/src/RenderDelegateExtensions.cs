using SeldaVik.Core.Collections;
using SeldaVik.Core.Maths;

namespace SeldaVik.Graphics.Direct2D
{
    /// <summary>
    /// Runs a spread of render items in slice order, later slices drawing over earlier ones.
    /// </summary>
    public static class RenderDelegateExtensions
    {
        /// <summary>
        /// Runs every slice, or, while the renderer holds a pushed range, the slices of that range
        /// (indices past the slice count wrap). Null slices are skipped.
        /// </summary>
        public static void RenderAll(this ISpreadReader<RenderDelegate> input, ImmediateRenderer renderer)
        {
            if (input.SliceCount == 0)
            {
                return;
            }
            Range<int> range;
            if (!renderer.TryGetRange(out range))
            {
                range = new Range<int>(0, input.SliceCount);
            }
            for (int i = range.MinimumValue; i < range.MaximumValue; i++)
            {
                var item = input[i];
                if (item != null)
                {
                    item(renderer);
                }
            }
        }
    }
}
