// Sets each particle's colour from the colour curve at its age (AgeColorizer).

cbuffer cbEmitData
{
    uint EmitCount;
    uint MaxParticles;
    uint EmitOffset;
    uint ThisFrameCount;
    uint ThisFrameStartOffset;
};

SamplerState LinearClamp { Filter = MIN_MAG_MIP_LINEAR; AddressU = Clamp; };

Texture1D<float4> ColorTexture : COLORTEXTURE;
float AgeSpeed : AGESPEED;

StructuredBuffer<float> AgeBuffer : AGEBUFFER;
RWStructuredBuffer<float4> ColorBuffer : RWCOLORBUFFER;

[numthreads(64, 1, 1)]
void CS(uint3 id : SV_DispatchThreadID)
{
    ColorBuffer[id.x] = ColorTexture.SampleLevel(LinearClamp, AgeBuffer[id.x] * AgeSpeed, 0);
}

technique11 AgeColorizer { pass P0 { SetComputeShader(CompileShader(cs_5_0, CS())); } }
