// Counts and lists, for each vertex, the triangles that use it (SmoothNormals, first pass).

StructuredBuffer<uint> IndexCounterBuffer : INDEXCOUNTERBUFFER;
StructuredBuffer<uint3> IndexBuffer : INDEXBUFFER;
RWStructuredBuffer<uint> ConnectionCountBuffer : RWCONNECTIONCOUNTBUFFER;
RWStructuredBuffer<uint> ConnectionBuffer : RWCONNECTIONBUFFER;

[numthreads(64, 1, 1)]
void CS(uint3 i : SV_DispatchThreadID)
{
    uint3 tri = IndexBuffer[i.x];
    uint slot;
    InterlockedAdd(ConnectionCountBuffer[tri.x], 1, slot);
    ConnectionBuffer[tri.x * 16 + slot] = i.x;
}

technique11 VertexConnections { pass P0 { SetComputeShader(CompileShader(cs_5_0, CS())); } }
