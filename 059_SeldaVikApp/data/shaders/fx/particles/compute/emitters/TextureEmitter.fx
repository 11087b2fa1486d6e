// TextureEmitter: Threshold appends the texels whose weighted color is above THRESHOLD; Emit and
// EmitColor write EMITTERCOUNT particles at random candidates, placed on XY by EMITTRANSFORM.

cbuffer cbEmitData
{
    uint EmitCount;
    uint MaxParticles;
    uint EmitOffset;
    uint ThisFrameCount;
    uint ThisFrameStartOffset;
};

Texture2D InputTexture : TEXTURE;
float Threshold : THRESHOLD;
float4 ColorWeight : COLORWEIGHT;
float2 InverseTextureSize : INVERSETEXTURESIZE;
float4x4 EmitTransform : EMITTRANSFORM;
int Count : EMITTERCOUNT;
uint RandomSeed : RANDOMSEED;

AppendStructuredBuffer<uint2> AppendEmitBuffer : RWEMITBUFFER;
StructuredBuffer<uint2> EmitBuffer : EMITBUFFER;
ByteAddressBuffer EmitBufferCount : EMITBUFFERCOUNT;

RWStructuredBuffer<float3> PositionBuffer : RWPOSITIONBUFFER;
RWStructuredBuffer<float3> VelocityBuffer : RWVELOCITYBUFFER;
RWStructuredBuffer<float> AgeBuffer : RWAGEBUFFER;
RWStructuredBuffer<float4> ColorBuffer : RWCOLORBUFFER;

[numthreads(8, 8, 1)]
void CS_Threshold(uint3 id : SV_DispatchThreadID)
{
    float4 c = InputTexture.Load(int3(id.xy, 0));
    if (dot(c, ColorWeight) > Threshold)
    {
        AppendEmitBuffer.Append(id.xy);
    }
}

uint2 Candidate(uint i)
{
    uint candidateCount = EmitBufferCount.Load(0);
    uint seed = (i + RandomSeed) * 747796405u + 2891336453u;
    return EmitBuffer[seed % max(candidateCount, 1)];
}

float3 TexelPosition(uint2 texel)
{
    float2 uv = (texel + 0.5f) * InverseTextureSize;
    return mul(float4(uv.x - 0.5f, 0.5f - uv.y, 0.0f, 1.0f), EmitTransform).xyz;
}

[numthreads(64, 1, 1)]
void CS_Emit(uint3 id : SV_DispatchThreadID)
{
    if (id.x >= (uint)Count || EmitBufferCount.Load(0) == 0) { return; }
    uint index = (EmitOffset + id.x) % MaxParticles;
    PositionBuffer[index] = TexelPosition(Candidate(id.x));
    VelocityBuffer[index] = 0;
    AgeBuffer[index] = 0;
}

[numthreads(64, 1, 1)]
void CS_EmitColor(uint3 id : SV_DispatchThreadID)
{
    if (id.x >= (uint)Count || EmitBufferCount.Load(0) == 0) { return; }
    uint index = (EmitOffset + id.x) % MaxParticles;
    uint2 texel = Candidate(id.x);
    PositionBuffer[index] = TexelPosition(texel);
    VelocityBuffer[index] = 0;
    AgeBuffer[index] = 0;
    ColorBuffer[index] = InputTexture.Load(int3(texel, 0));
}

technique11 Threshold { pass P0 { SetComputeShader(CompileShader(cs_5_0, CS_Threshold())); } }
technique11 Emit { pass P0 { SetComputeShader(CompileShader(cs_5_0, CS_Emit())); } }
technique11 EmitColor { pass P0 { SetComputeShader(CompileShader(cs_5_0, CS_EmitColor())); } }
