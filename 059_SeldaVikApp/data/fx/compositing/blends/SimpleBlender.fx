// Plainest source for SimpleBlendShaders' pixel shaders, one variant per BLEND_MODE (ColorBlendMode):
// the two inputs mixed by the mixer's opacity (pixel constant buffer 0), the alpha taken from the
// constant, the first input or the second.

cbuffer cbBlend : register(b0)
{
    float2 opacity;
};

Texture2D input1 : register(t0);
Texture2D input2 : register(t1);
SamplerState linearSampler : register(s0);

struct VSOut
{
    float4 position : SV_Position;
    float2 uv : TEXCOORD0;
};

float4 PS_Blend(VSOut input) : SV_Target
{
    return lerp(input1.Sample(linearSampler, input.uv), input2.Sample(linearSampler, input.uv), opacity.x);
}

float4 PS_Blend_First(VSOut input) : SV_Target
{
    float4 first = input1.Sample(linearSampler, input.uv);
    return lerp(first, input2.Sample(linearSampler, input.uv), first.a * opacity.x);
}

float4 PS_Blend_Second(VSOut input) : SV_Target
{
    float4 second = input2.Sample(linearSampler, input.uv);
    return lerp(input1.Sample(linearSampler, input.uv), second, second.a * opacity.x);
}
