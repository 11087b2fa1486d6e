// Plainest source for iQNoiseShaders: the noise constants (pixel constant buffer 0, as
// iqNoiseGenerator packs them) and the plain and ridged entry points, with plain bodies.

cbuffer cbNoise : register(b0)
{
    float2 frequency;
    float2 offset;
    float power;
    float strength;
    float valueOffset;
};

struct VSOut
{
    float4 position : SV_Position;
    float2 uv : TEXCOORD0;
};

float4 PS(VSOut input) : SV_Target
{
    return valueOffset;
}

float4 PS_Ridge(VSOut input) : SV_Target
{
    return valueOffset;
}
