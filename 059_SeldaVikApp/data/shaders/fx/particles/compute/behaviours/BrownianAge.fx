// Adds a random force, scaled by STRENGTH and the curve at each particle's age (AgeBrownian).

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
float Strength : STRENGTH;
StructuredBuffer<float3> RandomBuffer : RANDOMBUFFER;
int RandomBufferCount : RANDOMBUFFERCOUNT;
int RandomBufferOffset : RANDOMBUFFEROFFSET;

StructuredBuffer<float> AgeBuffer : AGEBUFFER;
RWStructuredBuffer<float3> ForceBuffer : RWFORCEBUFFER;
RWStructuredBuffer<float3> VelocityBuffer : RWVELOCITYBUFFER;
RWStructuredBuffer<float3> RotationForceBuffer : RWROTATIONFORCEBUFFER;
RWStructuredBuffer<float3> RotationVelocityBuffer : RWROTATIONVELOCITYBUFFER;

[numthreads(64, 1, 1)]
void CS(uint3 id : SV_DispatchThreadID)
{
    float3 r = RandomBuffer[(id.x + RandomBufferOffset) % max(RandomBufferCount, 1)];
    ForceBuffer[id.x] += r * Strength * CurveTexture.SampleLevel(LinearClamp, AgeBuffer[id.x] * AgeSpeed, 0);
}

technique11 BrownianAge { pass P0 { SetComputeShader(CompileShader(cs_5_0, CS())); } }
