/*
 * Plain struct of capacity limits and optional attribute switches for GPU geometry; a default
 * instance has zero capacities and every switch off.
 */
namespace SeldaVik.Graphics.Direct3D11.GpuGeometry
{
    public struct GpuGeometryDescription
    {
        public int MaxVertexCount;
        public int MaxIndexCount;
        public bool EnableColor;
        public bool EnableTexCoord;
        public bool EnableObjectId;
        public bool EnableTangentFrame;
        public int VertexWeightChannelCount;
        public int FaceWeightChannelCount;
    }
}
