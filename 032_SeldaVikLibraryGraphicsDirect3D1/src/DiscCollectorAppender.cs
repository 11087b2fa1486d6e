namespace SeldaVik.Library.Graphics.Direct3D11
{
    using SeldaVik.Core.Collections;
    using SeldaVik.Graphics.Direct3D11;
    using SeldaVik.Runtime;
    using SeldaVik.Runtime.Attributes;
    using SharpDX;
    using System.Collections.Generic;

    /// <summary>
    /// Disc descriptor that offsets every collected appender by one position, for a viewport
    /// position tool.
    /// </summary>
    [ServiceImporter]
    public class DiscCollectorAppender
    {
        private Vector3 position;
        private IReadOnlyList<Spread<DiscAppenderDelegate>> discAppenders;

        [Metadata("flt.library.graphics.direct3d11.discs.collector", "Collector", "Disc", SubCategory = "Descriptor", Author = "daldetro", Help = "")]
        [Operator(false)]
        public DiscAppenderDelegate Group(
            [ViewportTool(ViewportToolType.Position)] Vector3 position,
            [DataCollector] IReadOnlyList<Spread<DiscAppenderDelegate>> discAppenders)
        {
            this.position = position;
            this.discAppenders = discAppenders;

            return new DiscAppenderDelegate(this.Apply);
        }

        /// <summary>
        /// The offset is pushed before the children and popped after, so it nests with any outer
        /// offsets. Null lists and null slices are skipped.
        /// </summary>
        private void Apply(DiscAppender context)
        {
            context.PushPosition(position);

            for (int i = 0; i < discAppenders.Count; i++)
            {
                if (discAppenders[i] != null)
                {
                    for (int sliceIndex = 0; sliceIndex < discAppenders[i].SliceCount; sliceIndex++)
                    {
                        if (discAppenders[i][sliceIndex] != null)
                        {
                            discAppenders[i][sliceIndex](context);
                        }
                    }
                }
            }

            context.PopPosition();
        }
    }
}
