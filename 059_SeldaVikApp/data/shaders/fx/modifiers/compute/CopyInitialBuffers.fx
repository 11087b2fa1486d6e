// Copies a CPU-built mesh into a structured geometry's vertex buffers and appends its triangles
// (CPUGenerator).

uint VerticesCount : VERTICESCOUNT;
uint IndicesCount : INDICESCOUNT;

StructuredBuffer<float3> InitialPositionBuffer : INITIALPOSITIONBUFFER;
StructuredBuffer<float3> InitialNormalsBuffer : INITIALNORMALSBUFFER;
StructuredBuffer<uint3> InitialIndexBuffer : INITIALINDEXBUFFER;

RWStructuredBuffer<float3> PositionBuffer : RWPOSITIONBUFFER;
RWStructuredBuffer<float3> NormalsBuffer : RWNORMALSBUFFER;
AppendStructuredBuffer<uint3> AppendIndexBuffer : RWAPENDINDEXBUFFER;

[numthreads(64, 1, 1)]
void CSVertices(uint3 i : SV_DispatchThreadID)
{
    if (i.x >= VerticesCount) { return; }
    PositionBuffer[i.x] = InitialPositionBuffer[i.x];
    NormalsBuffer[i.x] = InitialNormalsBuffer[i.x];
}

[numthreads(64, 1, 1)]
void CSIndices(uint3 i : SV_DispatchThreadID)
{
    if (i.x >= IndicesCount) { return; }
    AppendIndexBuffer.Append(InitialIndexBuffer[i.x]);
}

technique11 CopyVertices { pass P0 { SetComputeShader(CompileShader(cs_5_0, CSVertices())); } }
technique11 CopyIndices { pass P0 { SetComputeShader(CompileShader(cs_5_0, CSIndices())); } }
