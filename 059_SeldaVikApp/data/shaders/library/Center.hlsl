// Shader function library "Center" (AppNodeLister: flt.sg.tripointCenter.TriPoint::TriDiagonal):
// plainest form, a triangle point function: the point halfway along a triangle's diagonal.
namespace TriPoint
{
    export float3 TriDiagonal(float3 p0, float3 p1, float3 p2)
    {
        return (p1 + p2) * 0.5;
    }
}
