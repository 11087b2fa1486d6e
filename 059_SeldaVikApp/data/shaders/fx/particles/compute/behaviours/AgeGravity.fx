// Adds GRAVITY, scaled by the curve at each particle's age, to its force (AgeGravity).

cbuffer cbEmitData
{
    uint EmitCount;
    uint MaxParticles;
    uint EmitOffset;
    uint ThisFrameCount;
    uint ThisFrameStartOffset;
};

SamplerState LinearClamp { Filter = MIN_MAG_MIP_LINEAR; AddressU = Clamp; };

Texture1D<float> CurveTexture : COLORTEXTURE;
float AgeSpeed : AGESPEED;
float DeltaTime : DELTATIME;
float3 Gravity : GRAVITY;

StructuredBuffer<float> AgeBuffer : AGEBUFFER;
RWStructuredBuffer<float3> ForceBuffer : RWFORCEBUFFER;
RWStructuredBuffer<float3> RotationForceBuffer : RWROTATIONFORCEBUFFER;

[numthreads(64, 1, 1)]
void CS(uint3 id : SV_DispatchThreadID)
{
    ForceBuffer[id.x] += Gravity * CurveTexture.SampleLevel(LinearClamp, AgeBuffer[id.x] * AgeSpeed, 0);
}

technique11 AgeGravity { pass P0 { SetComputeShader(CompileShader(cs_5_0, CS())); } }
