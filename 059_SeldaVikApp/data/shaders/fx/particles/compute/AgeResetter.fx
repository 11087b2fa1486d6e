// Sets the age of the particles emitted this frame to zero (ParticleEmitterHandler).

cbuffer cbEmitData
{
    uint EmitCount;
    uint MaxParticles;
    uint EmitOffset;
    uint ThisFrameCount;
    uint ThisFrameStartOffset;
};

RWStructuredBuffer<float> AgeBuffer : RWAGEBUFFER;

[numthreads(64, 1, 1)]
void CS(uint3 id : SV_DispatchThreadID)
{
    AgeBuffer[(ThisFrameStartOffset + id.x) % MaxParticles] = 0;
}

technique11 ResetAge { pass P0 { SetComputeShader(CompileShader(cs_5_0, CS())); } }
