/*
 * Declares a line-segment source that can be enabled, is attached to a layer context with renderer
 * options passed by reference, and draws into a layer context. Its options struct reports color,
 * extrusion and radius support and the output topology.
 */
namespace SeldaVik.Graphics.Direct3D11
{
    using SeldaVik.Core.Graphics;
    using SeldaVik.Graphics.Direct3D11.LayerRenderer;

    public interface ISegmentSource
    {
        bool Enabled { get; }
        LineSegmentSourceOptions Options { get; }
        void Attach(RenderLayerContext layerContext, ref LineSegmentRendererOptions options);
        void Draw(RenderLayerContext layerContext);
    }

    public struct LineSegmentSourceOptions
    {
        public bool EnableColor;
        public bool AllowExtrusion;
        public bool AllowRadius;

        public LineSegmentSourceOutputTopology OutputTopology;
    }

    public enum LineSegmentSourceOutputTopology
    {
        PointFromTo,
        Line
    }
}
