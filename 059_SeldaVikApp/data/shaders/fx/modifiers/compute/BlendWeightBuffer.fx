// Blends two weight channels into a third (BlendFaceWeight/BlendVertexWeight): by Amount
// (Blend3WayStatic) or by a per-element map channel (Blend3WayBuffer).

cbuffer cbBlend
{
    float Amount : AMOUNT = 0;
};

ByteAddressBuffer VertexCountBuffer : VERTEXCOUNTERBUFFER;
StructuredBuffer<float> WeightBuffer1 : WEIGHTBUFFER1;
StructuredBuffer<float> WeightBuffer2 : WEIGHTBUFFER2;
StructuredBuffer<float> BlendBuffer : BLENDBUFFER;
RWStructuredBuffer<float> RWWeightBuffer : RWWEIGHTBUFFER;

[numthreads(64, 1, 1)]
void CSStatic(uint3 i : SV_DispatchThreadID)
{
    if (i.x >= VertexCountBuffer.Load(0)) { return; }
    RWWeightBuffer[i.x] = lerp(WeightBuffer1[i.x], WeightBuffer2[i.x], Amount);
}

[numthreads(64, 1, 1)]
void CSBuffer(uint3 i : SV_DispatchThreadID)
{
    if (i.x >= VertexCountBuffer.Load(0)) { return; }
    RWWeightBuffer[i.x] = lerp(WeightBuffer1[i.x], WeightBuffer2[i.x], BlendBuffer[i.x] * Amount);
}

technique11 Blend3WayStatic { pass P0 { SetComputeShader(CompileShader(cs_5_0, CSStatic())); } }
technique11 Blend3WayBuffer { pass P0 { SetComputeShader(CompileShader(cs_5_0, CSBuffer())); } }
