// WireChannel forward material (flt.dx11.sg.fmat.wirechannel, WireChannelNode): the vertices of a
// compute geometry drawn as points, coloured from a palette and faded by a vertex weight channel.

cbuffer cbCamera
{
    float4x4 tV;
    float4x4 tP;
    float4x4 tVP;
};

cbuffer cbObject
{
    float4x4 tW : WORLD;
    float4 col = 1;
    int shiftColor = 0;
};

StructuredBuffer<float3> PositionBuffer;
StructuredBuffer<float4> ColorBuffer;
StructuredBuffer<float> AlphaBuffer;

struct PSIn
{
    float4 pos : SV_Position;
    float4 color : COLOR0;
};

PSIn VS(uint vid : SV_VertexID)
{
    uint colorCount, stride;
    ColorBuffer.GetDimensions(colorCount, stride);
    PSIn output;
    output.pos = mul(mul(float4(PositionBuffer[vid], 1), tW), tVP);
    output.color = col * ColorBuffer[(vid + shiftColor) % colorCount];
    output.color.a *= AlphaBuffer[vid];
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
