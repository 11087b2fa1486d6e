// HSCB post unit (EvveTo.PostProcessing.HSCB): hue, saturation, contrast and brightness of the input.

Texture2D InputTexture : INPUTTEXTURE;

cbuffer cbParams
{
    float Hue;
    float Saturation;
    float Contrast;
    float Brightness;
};

float4 PS(float4 p : SV_Position) : SV_Target
{
    float4 c = InputTexture.Load(int3(p.xy, 0));
    float3 k = float3(0.57735, 0.57735, 0.57735);
    float a = Hue * 6.2831853;
    float3 rgb = c.rgb * cos(a) + cross(k, c.rgb) * sin(a) + k * dot(k, c.rgb) * (1 - cos(a));
    float luma = dot(rgb, float3(0.299, 0.587, 0.114));
    rgb = lerp(luma.xxx, rgb, Saturation);
    rgb = (rgb - 0.5) * Contrast + 0.5 + Brightness;
    return float4(rgb, c.a);
}

technique11 HSCB
{
    pass P0
    {
        SetPixelShader(CompileShader(ps_5_0, PS()));
    }
}
