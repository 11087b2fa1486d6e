// Constant forward material (flt.dx11.sg.fmat.constant, ConstantDrawerNode): a solid colour, or the
// colour times a texture, over geometry moved by the world matrix and the camera buffer.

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

Texture2D texture2d;
SamplerState linearSampler
{
    Filter = MIN_MAG_MIP_LINEAR;
};

struct VSIn
{
    float4 pos : POSITION;
};

struct VSInTextured
{
    float4 pos : POSITION;
    float2 uv : TEXCOORD0;
};

struct PSIn
{
    float4 pos : SV_Position;
    float2 uv : TEXCOORD0;
};

PSIn VS(VSIn input)
{
    PSIn output;
    output.pos = mul(mul(input.pos, tW), tVP);
    output.uv = 0;
    return output;
}

PSIn VS_Textured(VSInTextured input)
{
    PSIn output;
    output.pos = mul(mul(input.pos, tW), tVP);
    output.uv = input.uv;
    return output;
}

float4 PS(PSIn input) : SV_Target
{
    return color;
}

float4 PS_Textured(PSIn input) : SV_Target
{
    return color * texture2d.Sample(linearSampler, input.uv);
}

technique11 Render
{
    pass P0
    {
        SetVertexShader(CompileShader(vs_5_0, VS()));
        SetPixelShader(CompileShader(ps_5_0, PS()));
    }
}

technique11 RenderTextured
{
    pass P0
    {
        SetVertexShader(CompileShader(vs_5_0, VS_Textured()));
        SetPixelShader(CompileShader(ps_5_0, PS_Textured()));
    }
}
