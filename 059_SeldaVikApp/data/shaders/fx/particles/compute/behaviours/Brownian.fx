// Brownian (EvveTo.Particles.Brownian): adds a random force from RANDOMBUFFER, scaled by STRENGTH,
// to each particle's force (or rotation force).

cbuffer cbEmitData
{
    uint EmitCount;
    uint MaxParticles;
    uint EmitOffset;
    uint ThisFrameCount;
    uint ThisFrameStartOffset;
};

float3 Strength : STRENGTH;
float DeltaTime : DELTATIME;
uint RandomBufferCount : RANDOMBUFFERCOUNT;
uint RandomBufferOffset : RANDOMBUFFEROFFSET;
StructuredBuffer<float3> RandomBuffer : RANDOMBUFFER;

RWStructuredBuffer<float3> ForceBuffer : RWFORCEBUFFER;
RWStructuredBuffer<float3> RotationForceBuffer : RWROTATIONFORCEBUFFER;

[numthreads(64, 1, 1)]
void CS(uint3 id : SV_DispatchThreadID)
{
    ForceBuffer[id.x] += RandomBuffer[(id.x + RandomBufferOffset) % max(RandomBufferCount, 1)] * Strength;
}

technique11 Brownian { pass P0 { SetComputeShader(CompileShader(cs_5_0, CS())); } }
