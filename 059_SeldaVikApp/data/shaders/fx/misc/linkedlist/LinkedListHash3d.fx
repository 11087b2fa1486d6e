// Builds a linked list per grid cell of the transformed positions (LinkedList3D): each element
// links to the previous head of its cell.

StructuredBuffer<float3> PositionBuffer : POSITIONBUFFER;
float4x4 PointTransform : POINTTRANSFORM;
int GridCellSize : GRIDCELLSIZE;

RWStructuredBuffer<uint2> LinkBuffer : RWLINKBUFFER;
RWStructuredBuffer<uint> OffsetBuffer : RWOFFSETBUFFER;

[numthreads(64, 1, 1)]
void CS(uint3 id : SV_DispatchThreadID)
{
    float3 p = mul(float4(PositionBuffer[id.x], 1), PointTransform).xyz;
    uint3 cell = (uint3)saturate(p * 0.5 + 0.5) * (GridCellSize - 1);
    uint index = cell.x + cell.y * GridCellSize + cell.z * GridCellSize * GridCellSize;
    uint previous;
    InterlockedExchange(OffsetBuffer[index], id.x, previous);
    LinkBuffer[id.x] = uint2(id.x, previous);
}

technique11 BuildHash { pass P0 { SetComputeShader(CompileShader(cs_5_0, CS())); } }
