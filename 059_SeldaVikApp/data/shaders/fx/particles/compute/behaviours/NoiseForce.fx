// NoiseForce (EvveTo.Particles.NoiseForce): adds a noise force, sampled at each particle's position,
// to its force (or rotation).

cbuffer cbEmitData
{
    uint EmitCount;
    uint MaxParticles;
    uint EmitOffset;
    uint ThisFrameCount;
    uint ThisFrameStartOffset;
};

float3 CurlStrength;
float3 NoiseFreqeuency;
float3 NoiseOffset;

StructuredBuffer<float3> PositionBuffer : POSITIONBUFFER;
RWStructuredBuffer<float3> ForceBuffer : RWFORCEBUFFER;
RWStructuredBuffer<float4> RotationBuffer : RWROTATIONBUFFER;

[numthreads(64, 1, 1)]
void CS(uint3 id : SV_DispatchThreadID)
{
    float3 p = PositionBuffer[id.x] * NoiseFreqeuency + NoiseOffset;
    ForceBuffer[id.x] += sin(p.yzx) * CurlStrength;
}

technique11 NoiseForce { pass P0 { SetComputeShader(CompileShader(cs_5_0, CS())); } }
