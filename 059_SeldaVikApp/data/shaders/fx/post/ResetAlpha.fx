// ResetAlpha post unit (EvveTo.PostProcessing.ResetAlpha): sets the alpha channel of the input to Alpha, keeping its colour.

Texture2D InputTexture : INPUTTEXTURE;

cbuffer cbParams
{
    float Alpha;
};

float4 PS(float4 p : SV_Position) : SV_Target
{
    return float4(InputTexture.Load(int3(p.xy, 0)).rgb, Alpha);
}

technique11 ResetAlpha
{
    pass P0
    {
        SetPixelShader(CompileShader(ps_5_0, PS()));
    }
}
