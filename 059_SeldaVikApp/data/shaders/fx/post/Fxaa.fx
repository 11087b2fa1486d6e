// Fxaa post unit (EvveTo.PostProcessing.Fxaa): fast approximate anti-aliasing: blends across luma edges stronger than EdgeThreshold, by Subpixel.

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
    float Subpixel;
    float EdgeThreshold;
};

float4 PS(float4 p : SV_Position) : SV_Target
{
    float2 uv = p.xy * InvTargetSize;
    float4 c = InputTexture.SampleLevel(LinearSampler, uv, 0);
    float3 l = float3(0.299, 0.587, 0.114);
    float n = dot(InputTexture.SampleLevel(LinearSampler, uv - float2(0, InvTargetSize.y), 0).rgb, l);
    float s = dot(InputTexture.SampleLevel(LinearSampler, uv + float2(0, InvTargetSize.y), 0).rgb, l);
    float w = dot(InputTexture.SampleLevel(LinearSampler, uv - float2(InvTargetSize.x, 0), 0).rgb, l);
    float e = dot(InputTexture.SampleLevel(LinearSampler, uv + float2(InvTargetSize.x, 0), 0).rgb, l);
    float range = max(max(n, s), max(w, e)) - min(min(n, s), min(w, e));
    if (range < EdgeThreshold) return c;
    float2 dir = normalize(float2(-(n - s), w - e) + 0.0001) * InvTargetSize;
    float3 blend = 0.5 * (InputTexture.SampleLevel(LinearSampler, uv + dir * 0.5, 0).rgb + InputTexture.SampleLevel(LinearSampler, uv - dir * 0.5, 0).rgb);
    return float4(lerp(c.rgb, blend, Subpixel), c.a);
}

technique11 Fxaa
{
    pass P0
    {
        SetPixelShader(CompileShader(ps_5_0, PS()));
    }
}
