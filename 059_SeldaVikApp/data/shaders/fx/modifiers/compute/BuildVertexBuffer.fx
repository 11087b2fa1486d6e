// Copies a compute geometry's vertex data into raw vertex buffers (AsStandardGeometry): float3
// elements (positions, normals) with CopyFloat3, single floats (the first weight channel) with
// CopyFloat, as many as the vertex counter holds.

ByteAddressBuffer ElementCountBuffer : ELEMENTCOUNTBUFFER;
StructuredBuffer<float3> Float3Buffer : FLOAT3BUFFER;
StructuredBuffer<float> FloatBuffer : FLOATBUFFER;
RWByteAddressBuffer RWVertexBuffer : RWVERTEXBUFFER;

[numthreads(64, 1, 1)]
void CSFloat3(uint3 i : SV_DispatchThreadID)
{
    if (i.x >= ElementCountBuffer.Load(0)) { return; }
    RWVertexBuffer.Store3(i.x * 12, asuint(Float3Buffer[i.x]));
}

[numthreads(64, 1, 1)]
void CSFloat(uint3 i : SV_DispatchThreadID)
{
    if (i.x >= ElementCountBuffer.Load(0)) { return; }
    RWVertexBuffer.Store(i.x * 4, asuint(FloatBuffer[i.x]));
}

technique11 CopyFloat3 { pass P0 { SetComputeShader(CompileShader(cs_5_0, CSFloat3())); } }
technique11 CopyFloat { pass P0 { SetComputeShader(CompileShader(cs_5_0, CSFloat())); } }
