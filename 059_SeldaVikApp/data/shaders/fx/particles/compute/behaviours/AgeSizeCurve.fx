// Sets each particle's size from the size curve at its age (AgeSizeCurve).

cbuffer cbEmitData
{
    uint EmitCount;
    uint MaxParticles;
    uint EmitOffset;
    uint ThisFrameCount;
    uint ThisFrameStartOffset;
};

Texture1D<float> SizeTexture : SIZETEXTURE;
float AgeSpeed : AGESPEED;

SamplerState LinearClamp { Filter = MIN_MAG_MIP_LINEAR; AddressU = Clamp; };

StructuredBuffer<float> AgeBuffer : AGEBUFFER;
RWStructuredBuffer<float> SizeBuffer : RWSIZEBUFFER;

[numthreads(64, 1, 1)]
void CS(uint3 id : SV_DispatchThreadID)
{
    SizeBuffer[id.x] = SizeTexture.SampleLevel(LinearClamp, AgeBuffer[id.x] * AgeSpeed, 0);
}

technique11 AgeSizeCurve { pass P0 { SetComputeShader(CompileShader(cs_5_0, CS())); } }
