// Writes EMITTERCOUNT particles from the positions and velocities the SphereEmitter uploads, after
// the ones already emitted. EmitColor also writes EMITCOLOR.

cbuffer cbEmitData
{
    uint EmitCount;
    uint MaxParticles;
    uint EmitOffset;
    uint ThisFrameCount;
    uint ThisFrameStartOffset;
};

int Count : EMITTERCOUNT;
float4 Color : EMITCOLOR;

StructuredBuffer<float3> EmitPositionBuffer : EMITPOSITIONBUFFER;
StructuredBuffer<float3> EmitVelocityBuffer : EMITVELOCITYBUFFER;

RWStructuredBuffer<float3> PositionBuffer : RWPOSITIONBUFFER;
RWStructuredBuffer<float3> VelocityBuffer : RWVELOCITYBUFFER;
RWStructuredBuffer<float> AgeBuffer : RWAGEBUFFER;
RWStructuredBuffer<float4> ColorBuffer : RWCOLORBUFFER;

[numthreads(8, 1, 1)]
void CS_Emit(uint3 id : SV_DispatchThreadID)
{
    uint index = (EmitOffset + id.x) % MaxParticles;
    PositionBuffer[index] = EmitPositionBuffer[id.x];
    VelocityBuffer[index] = EmitVelocityBuffer[id.x];
    AgeBuffer[index] = 0;
}

[numthreads(8, 1, 1)]
void CS_EmitColor(uint3 id : SV_DispatchThreadID)
{
    uint index = (EmitOffset + id.x) % MaxParticles;
    PositionBuffer[index] = EmitPositionBuffer[id.x];
    VelocityBuffer[index] = EmitVelocityBuffer[id.x];
    AgeBuffer[index] = 0;
    ColorBuffer[index] = Color;
}

technique11 Emit { pass P0 { SetComputeShader(CompileShader(cs_5_0, CS_Emit())); } }
technique11 EmitColor { pass P0 { SetComputeShader(CompileShader(cs_5_0, CS_EmitColor())); } }
