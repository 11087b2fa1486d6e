// Plainest source for 014 BlitShaders' channel pixel shader: one variant per CHANNEL (ColorChannel,
// Red 0 to Alpha 3), the input texture's channel of that index.

Texture2D inputTexture : register(t0);
SamplerState linearSampler : register(s0);

struct VSOut
{
    float4 position : SV_Position;
    float2 uv : TEXCOORD0;
};

float4 PS(VSOut input) : SV_Target
{
    return inputTexture.Sample(linearSampler, input.uv)[CHANNEL];
}
