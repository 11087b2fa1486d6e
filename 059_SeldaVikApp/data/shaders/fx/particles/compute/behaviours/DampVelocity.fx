// DampVelocity (EvveTo.Particles.VelocityDamp): Damp scales each velocity down by DAMPINGAMOUT,
// Clamp limits it to CLAMPVALUE, DampClamp does both.

cbuffer cbEmitData
{
    uint EmitCount;
    uint MaxParticles;
    uint EmitOffset;
    uint ThisFrameCount;
    uint ThisFrameStartOffset;
};

float DampingAmount : DAMPINGAMOUT;
float3 ClampValue : CLAMPVALUE;

RWStructuredBuffer<float3> VelocityBuffer : RWVELOCITYBUFFER;
RWStructuredBuffer<float3> RotationVelocityBuffer : RWROTATIONVELOCITYBUFFER;

[numthreads(64, 1, 1)]
void CS_Damp(uint3 id : SV_DispatchThreadID)
{
    VelocityBuffer[id.x] *= (1 - DampingAmount);
}

[numthreads(64, 1, 1)]
void CS_Clamp(uint3 id : SV_DispatchThreadID)
{
    VelocityBuffer[id.x] = clamp(VelocityBuffer[id.x], -ClampValue, ClampValue);
}

[numthreads(64, 1, 1)]
void CS_DampClamp(uint3 id : SV_DispatchThreadID)
{
    VelocityBuffer[id.x] = clamp(VelocityBuffer[id.x] * (1 - DampingAmount), -ClampValue, ClampValue);
}

technique11 Damp { pass P0 { SetComputeShader(CompileShader(cs_5_0, CS_Damp())); } }
technique11 Clamp { pass P0 { SetComputeShader(CompileShader(cs_5_0, CS_Clamp())); } }
technique11 DampClamp { pass P0 { SetComputeShader(CompileShader(cs_5_0, CS_DampClamp())); } }
