// Edge post unit (EvveTo.PostProcessing.Edge): edge detection of the input (Sobel on luma), scaled by Strength.

Texture2D InputTexture : INPUTTEXTURE;

cbuffer cbParams
{
    float Strength;
};

float4 PS(float4 p : SV_Position) : SV_Target
{
    float3 l = float3(0.299, 0.587, 0.114);
    float gx = 0; float gy = 0;
    for (int x = -1; x <= 1; x++) for (int y = -1; y <= 1; y++)
    {
        float v = dot(InputTexture.Load(int3(p.xy + int2(x, y), 0)).rgb, l);
        gx += v * x * (2 - abs(y)); gy += v * y * (2 - abs(x));
    }
    float e = saturate(sqrt(gx * gx + gy * gy) * Strength);
    return float4(e, e, e, InputTexture.Load(int3(p.xy, 0)).a);
}

technique11 Edge
{
    pass P0
    {
        SetPixelShader(CompileShader(ps_5_0, PS()));
    }
}
