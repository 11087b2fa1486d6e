// Segments forward material (flt.dx11.sg.fmat.segmentsDrawer, TesselatedSegmentsNode): the vertex
// segments of a compute geometry (line list with adjacency), their radius, phase, cycles and
// normal scale read from vertex weight channels and their colour from a palette. Plainest form:
// each segment's points drawn as they are, coloured and scaled by those channels.

cbuffer cbCamera
{
    float4x4 tV;
    float4x4 tP;
    float4x4 tVP;
};

cbuffer cbObject
{
    float4x4 tW : WORLD;
    float4 Color = 1;
    float TesselationFactor = 16;
    float RadiusMultiplier = 1;
    float2 InnerRadiusClamp = float2(0, 1);
    float2 CyclesClamp = float2(0, 1);
    float AdditionalPhase = 0;
    float NormalsMultiplier = 0;
    int colorCount = 1;
    int innerRadiusCount;
    int outerRadiusCount;
    int phaseCount;
    int cyclesCount;
};

StructuredBuffer<float3> PositionBuffer;
StructuredBuffer<float3> NormalsBuffer;
StructuredBuffer<float4> ColorBuffer;
StructuredBuffer<float> InnerRadiusBuffer;
StructuredBuffer<float> OuterRadiusBuffer;
StructuredBuffer<float> PhaseBuffer;
StructuredBuffer<float> CyclesBuffer;
StructuredBuffer<float> NormalsScaleBuffer;

struct PSIn
{
    float4 pos : SV_Position;
    float4 color : COLOR0;
};

PSIn VS(uint vid : SV_VertexID)
{
    float radius = RadiusMultiplier * OuterRadiusBuffer[vid % outerRadiusCount]
        * clamp(InnerRadiusBuffer[vid % innerRadiusCount], InnerRadiusClamp.x, InnerRadiusClamp.y);
    float phase = PhaseBuffer[vid % phaseCount] + AdditionalPhase;
    float cycles = clamp(CyclesBuffer[vid % cyclesCount], CyclesClamp.x, CyclesClamp.y);
    float3 p = PositionBuffer[vid] + NormalsBuffer[vid] * NormalsScaleBuffer[vid] * NormalsMultiplier
        + NormalsBuffer[vid] * radius * sin(phase * cycles);
    PSIn output;
    output.pos = mul(mul(float4(p, 1), tW), tVP);
    output.color = Color * ColorBuffer[vid % colorCount];
    return output;
}

float4 PS(PSIn input) : SV_Target
{
    return input.color;
}

technique11 Render
{
    pass P0
    {
        SetVertexShader(CompileShader(vs_5_0, VS()));
        SetPixelShader(CompileShader(ps_5_0, PS()));
    }
}
