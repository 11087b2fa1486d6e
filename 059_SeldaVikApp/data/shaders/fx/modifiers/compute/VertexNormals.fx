// Averages the face normals of the triangles connected to each vertex (SmoothNormals, second pass).

ByteAddressBuffer VertexCountBuffer : VERTEXCOUNTBUFFER;
StructuredBuffer<uint> ConnectionCountBuffer : CONNECTIONCOUNTBUFFER;
StructuredBuffer<uint> ConnectionBuffer : CONNECTIONBUFFER;
StructuredBuffer<float3> PositionBuffer : POSITIONBUFFER;
StructuredBuffer<uint3> IndexBuffer : INDEXBUFFER;
RWStructuredBuffer<float3> NormalBuffer : RWNORMALBUFFER;

[numthreads(64, 1, 1)]
void CS(uint3 i : SV_DispatchThreadID)
{
    float3 n = 0;
    for (uint c = 0; c < ConnectionCountBuffer[i.x]; c++)
    {
        uint3 tri = IndexBuffer[ConnectionBuffer[i.x * 16 + c]];
        n += cross(PositionBuffer[tri.y] - PositionBuffer[tri.x], PositionBuffer[tri.z] - PositionBuffer[tri.x]);
    }
    NormalBuffer[i.x] = normalize(n);
}

technique11 GenerateNormalsIndirect { pass P0 { SetComputeShader(CompileShader(cs_5_0, CS())); } }
