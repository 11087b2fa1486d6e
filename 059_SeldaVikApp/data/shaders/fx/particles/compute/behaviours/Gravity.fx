// Adds GRAVITY to the force of each particle (or to its rotation force).

cbuffer cbEmitData
{
    uint EmitCount;
    uint MaxParticles;
    uint EmitOffset;
    uint ThisFrameCount;
    uint ThisFrameStartOffset;
};

float3 Gravity : GRAVITY;
float DeltaTime : DELTATIME;

RWStructuredBuffer<float3> ForceBuffer : RWFORCEBUFFER;
RWStructuredBuffer<float3> RotationForceBuffer : RWROTATIONFORCEBUFFER;

[numthreads(64, 1, 1)]
void CS(uint3 id : SV_DispatchThreadID)
{
    ForceBuffer[id.x] += Gravity;
}

technique11 Gravity { pass P0 { SetComputeShader(CompileShader(cs_5_0, CS())); } }
