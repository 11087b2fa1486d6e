// ColorWeight forward material (flt.dx11.sg.fmat.coloralphaWeight, ColorAlphaWeightNode): a compute
// geometry's triangles coloured between color1 and color2 by one face weight channel, and faded
// by another when UseAlpha is set.

cbuffer cbCamera
{
    float4x4 tV;
    float4x4 tP;
    float4x4 tVP;
};

cbuffer cbObject
{
    float4x4 tW : WORLD;
    float4 color1 = 1;
    float4 color2 = 1;
    bool UseAlpha = false;
};

StructuredBuffer<float3> PositionBuffer : POSITIONBUFFER;
StructuredBuffer<float> FaceWeightBuffer : FACEWEIGHTBUFFER;
StructuredBuffer<float> FaceWeightBuffer2 : FACEWEIGHTBUFFER2;

struct PSIn
{
    float4 pos : SV_Position;
};

PSIn VS(uint vid : SV_VertexID)
{
    PSIn output;
    output.pos = mul(mul(float4(PositionBuffer[vid], 1), tW), tVP);
    return output;
}

float4 PS(PSIn input, uint face : SV_PrimitiveID) : SV_Target
{
    float4 c = lerp(color1, color2, FaceWeightBuffer2[face]);
    if (UseAlpha)
    {
        c.a *= FaceWeightBuffer[face];
    }
    return c;
}

technique11 Render
{
    pass P0
    {
        SetVertexShader(CompileShader(vs_5_0, VS()));
        SetPixelShader(CompileShader(ps_5_0, PS()));
    }
}
