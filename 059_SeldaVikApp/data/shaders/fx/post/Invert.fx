// Invert post unit (EvveTo.PostProcessing.Invert): inverts the colour of the input, blended in by Amount; alpha is kept.

Texture2D InputTexture : INPUTTEXTURE;

cbuffer cbParams
{
    float Amount;
};

float4 PS(float4 p : SV_Position) : SV_Target
{
    float4 c = InputTexture.Load(int3(p.xy, 0));
    return float4(lerp(c.rgb, 1 - c.rgb, Amount), c.a);
}

technique11 Invert
{
    pass P0
    {
        SetPixelShader(CompileShader(ps_5_0, PS()));
    }
}
