/*
 * Groups disc appenders passed as parameter spreads into one appender that runs them under a
 * pushed position. Group stores the inputs and returns a delegate over Apply. Apply pushes the
 * position, calls each non-null appender in argument order and then slice order, and pops the
 * position.
 */
namespace SeldaVik.Library.Graphics.Direct3D11
{
    using SeldaVik.Core.Collections;
    using SeldaVik.Graphics.Direct3D11;
    using SeldaVik.Graphics.Direct3D11.LayerRenderer;
    using SeldaVik.Runtime.Attributes;
    using SharpDX;

    [ServiceImporter]
    public class DiscGroupAppender
    {
        private Vector3 position;
        /// <summary>
        /// A params array; with no spreads it is empty, and Apply only pushes and pops the
        /// position.
        /// </summary>
        private Spread<DiscAppenderDelegate>[] parentLayers;

        [Metadata("flt.library.graphics.direct3d11.discs.group", "Group", "Disc", SubCategory = "Descriptor", Author = "daldetro", Help = "")]
        [Operator(false)]
        public DiscAppenderDelegate Group(Vector3 position, params Spread<DiscAppenderDelegate>[] parentLayers)
        {
            this.position = position;
            this.parentLayers = parentLayers;

            return new DiscAppenderDelegate(this.Apply);
        }

        private void Apply(DiscAppender context)
        {
            // The push and pop bracket all children, so the position is in place for each one and
            // removed afterward.
            context.PushPosition(position);

            for (int i = 0; i < parentLayers.Length; i++)
            {
                if (parentLayers[i] != null)
                {
                    for (int sliceIndex = 0; sliceIndex < parentLayers[i].SliceCount; sliceIndex++)
                    {
                        // Null spreads and null slices are skipped; the rest still run in order.
                        if (parentLayers[i][sliceIndex] != null)
                        {
                            parentLayers[i][sliceIndex](context);
                        }
                    }
                }
            }

            context.PopPosition();
        }
    }
}
