// AlphaWeight forward material (flt.dx11.sg.fmat.alphaWeight, AlphaWeightNode): a compute
// geometry's triangles in one colour, each face's alpha read from a face weight channel.

cbuffer cbCamera
{
    float4x4 tV;
    float4x4 tP;
    float4x4 tVP;
};

cbuffer cbObject
{
    float4x4 tW : WORLD;
    float4 color = 1;
};

StructuredBuffer<float3> PositionBuffer : POSITIONBUFFER;
StructuredBuffer<float> FaceWeightBuffer : FACEWEIGHTBUFFER;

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
    return float4(color.rgb, color.a * FaceWeightBuffer[face]);
}

technique11 Render
{
    pass P0
    {
        SetVertexShader(CompileShader(vs_5_0, VS()));
        SetPixelShader(CompileShader(ps_5_0, PS()));
    }
}
