// Moves each particle back towards its initial position along the curve over TIME (TimedMorph).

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
float Time : TIME;
float MaxDist : MAXDIST;

StructuredBuffer<float3> InitialPositionBuffer : INITIALPOSITIONBUFFER;
RWStructuredBuffer<float3> PositionBuffer : RWPOSITIONBUFFER;

[numthreads(64, 1, 1)]
void CS(uint3 id : SV_DispatchThreadID)
{
    float t = CurveTexture.SampleLevel(LinearClamp, Time, 0);
    float3 p = PositionBuffer[id.x];
    float3 d = InitialPositionBuffer[id.x] - p;
    PositionBuffer[id.x] = p + d * t * saturate(length(d) / max(MaxDist, 0.0001));
}

technique11 MorphOriginTimer { pass P0 { SetComputeShader(CompileShader(cs_5_0, CS())); } }
