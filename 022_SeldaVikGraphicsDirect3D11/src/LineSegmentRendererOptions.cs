/*
 * Line-segment renderer settings: texture-coordinate generation, an extrusion geometry shader and
 * a pixel shader.
 */
namespace SeldaVik.Graphics.Direct3D11
{
    public struct LineSegmentRendererOptions
    {
        public bool GenerateTexCoord;
        public GeometryShaderResource ExtrudeGeometryShader;
        public PixelShaderResource PixelShader;
    }
}
