// Plainest source for VignetteShaders: the vignette's constants (pixel constant buffer 0: radius,
// softness, 1 - intensity, aspect) and input; with USE_MASK, the effect processor's mask (slot 32,
// its sampler at slot 1). The body passes the input through.

cbuffer cbVignette : register(b0)
{
    float4 vignette;
};

Texture2D inputTexture : register(t0);
SamplerState linearSampler : register(s0);

#if USE_MASK
Texture2D maskTexture : register(t32);
SamplerState maskSampler : register(s1);
#endif

struct VSOut
{
    float4 position : SV_Position;
    float2 uv : TEXCOORD0;
};

float4 PS(VSOut input) : SV_Target
{
#if USE_MASK
    return inputTexture.Sample(linearSampler, input.uv) * maskTexture.Sample(maskSampler, input.uv).r;
#else
    return inputTexture.Sample(linearSampler, input.uv);
#endif
}
