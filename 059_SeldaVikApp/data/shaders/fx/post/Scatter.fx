// Scatter post unit (EvveTo.PostProcessing.Scatter): light scattering (god rays): the input is sampled along the ray towards the light position on screen and summed with decay.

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
    float2 LightPosition;
    float Density;
    float Decay;
    float Weight;
    float Exposure;
    int Samples;
};

float4 PS(float4 p : SV_Position) : SV_Target
{
    float2 uv = p.xy * InvTargetSize;
    float2 step = (uv - LightPosition) * Density / max(Samples, 1);
    float4 c = InputTexture.SampleLevel(LinearSampler, uv, 0);
    float3 sum = c.rgb;
    float w = 1;
    for (int i = 0; i < Samples; i++)
    {
        uv -= step;
        sum += InputTexture.SampleLevel(LinearSampler, uv, 0).rgb * w * Weight;
        w *= Decay;
    }
    return float4(sum * Exposure, c.a);
}

technique11 Scatter
{
    pass P0
    {
        SetPixelShader(CompileShader(ps_5_0, PS()));
    }
}
