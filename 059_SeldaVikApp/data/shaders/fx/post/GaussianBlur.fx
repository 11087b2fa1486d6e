// GaussianBlur post unit (EvveTo.PostProcessing.GaussianBlur): separable Gaussian blur of Width pixels: a horizontal pass into a pooled target, then a vertical pass into the result.

Texture2D InputTexture : INPUTTEXTURE;

SamplerState LinearSampler
{
    Filter = MIN_MAG_MIP_LINEAR;
    AddressU = Clamp;
    AddressV = Clamp;
};

cbuffer cbParams
{
    float2 InvTargetSize;
    float Width;
};

float4 Blur(float2 uv, float2 axis)
{
    float sigma = max(Width, 0.001);
    float4 sum = 0;
    float total = 0;
    for (int i = -8; i <= 8; i++)
    {
        float w = exp(-(i * i) / (2 * sigma * sigma));
        sum += InputTexture.SampleLevel(LinearSampler, uv + axis * i * InvTargetSize, 0) * w;
        total += w;
    }
    return sum / total;
}

float4 PS_Horizontal(float4 p : SV_Position) : SV_Target
{
    return Blur(p.xy * InvTargetSize, float2(1, 0));
}

float4 PS_Vertical(float4 p : SV_Position) : SV_Target
{
    return Blur(p.xy * InvTargetSize, float2(0, 1));
}

technique11 GaussianBlur
{
    pass Horizontal
    {
        SetPixelShader(CompileShader(ps_5_0, PS_Horizontal()));
    }
    pass Vertical
    {
        SetPixelShader(CompileShader(ps_5_0, PS_Vertical()));
    }
}
