// Bloom post unit (EvveTo.PostProcessing.Bloom): bloom: the parts of the input brighter than Threshold are blurred over Radius pixels and added back by Intensity.

Texture2D InputTexture : INPUTTEXTURE;

cbuffer cbParams
{
    float Threshold;
    float Intensity;
    float Radius;
};

float4 PS(float4 p : SV_Position) : SV_Target
{
    float4 c = InputTexture.Load(int3(p.xy, 0));
    int r = max(1, (int)Radius);
    float3 glow = 0;
    for (int x = -2; x <= 2; x++) for (int y = -2; y <= 2; y++)
        glow += max(InputTexture.Load(int3(p.xy + int2(x, y) * r, 0)).rgb - Threshold, 0);
    return float4(c.rgb + glow / 25 * Intensity, c.a);
}

technique11 Bloom
{
    pass P0
    {
        SetPixelShader(CompileShader(ps_5_0, PS()));
    }
}
