// UnsharpMask post unit (EvveTo.PostProcessing.UnsharpMask): sharpens the input: adds Amount times the difference between the input and its box blur of Radius pixels.

Texture2D InputTexture : INPUTTEXTURE;

cbuffer cbParams
{
    float Radius;
    float Amount;
};

float4 PS(float4 p : SV_Position) : SV_Target
{
    float4 c = InputTexture.Load(int3(p.xy, 0));
    int r = max(1, (int)Radius);
    float3 blur = 0;
    for (int x = -1; x <= 1; x++) for (int y = -1; y <= 1; y++)
        blur += InputTexture.Load(int3(p.xy + int2(x, y) * r, 0)).rgb;
    blur /= 9;
    return float4(c.rgb + (c.rgb - blur) * Amount, c.a);
}

technique11 UnsharpMask
{
    pass P0
    {
        SetPixelShader(CompileShader(ps_5_0, PS()));
    }
}
