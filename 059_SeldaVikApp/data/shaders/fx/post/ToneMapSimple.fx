// ToneMapSimple post unit (EvveTo.PostProcessing.ToneMapSimple): maps high dynamic range colour to display range (Reinhard on the exposed colour, then gamma).

Texture2D InputTexture : INPUTTEXTURE;

cbuffer cbParams
{
    float Exposure;
    float Gamma;
};

float4 PS(float4 p : SV_Position) : SV_Target
{
    float4 c = InputTexture.Load(int3(p.xy, 0));
    float3 rgb = c.rgb * Exposure;
    rgb = rgb / (1 + rgb);
    return float4(pow(rgb, 1 / Gamma), c.a);
}

technique11 ToneMapSimple
{
    pass P0
    {
        SetPixelShader(CompileShader(ps_5_0, PS()));
    }
}
