// Keeps the triangles on one side of the plane (PlaneSlice/PlaneSplit): appends those whose
// first vertex lies in front of SLICEPLANE (behind it when INVERTPLANE).

float4 SlicePlane : SLICEPLANE = float4(0, 1, 0, 0);
bool InvertPlane : INVERTPLANE;

RWStructuredBuffer<float3> PositionBuffer : RWPOSITIONBUFFER;
RWStructuredBuffer<float3> NormalsBuffer : RWNORMALSBUFFER;
StructuredBuffer<uint> IndexCounterBuffer : INDEXCOUNTERBUFFER;
StructuredBuffer<uint3> IndexBuffer : INDEXBUFFER;
AppendStructuredBuffer<uint3> AppendIndexBuffer : RWAPPENDINDEXBUFFER;

[numthreads(64, 1, 1)]
void CS(uint3 i : SV_DispatchThreadID)
{
    uint3 tri = IndexBuffer[i.x];
    float d = dot(float4(PositionBuffer[tri.x], 1), SlicePlane);
    if ((d >= 0) != InvertPlane) { AppendIndexBuffer.Append(tri); }
}

technique11 SlicePlane { pass P0 { SetComputeShader(CompileShader(cs_5_0, CS())); } }
