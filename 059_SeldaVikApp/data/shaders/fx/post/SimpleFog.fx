// SimpleFog post unit (EvveTo.PostProcessing.SimpleFog): linear depth fog: blends the input towards Color between the Start and End view distances.

Texture2D InputTexture : INPUTTEXTURE;
Texture2D<float> DepthTexture : DEPTHTEXTURE;

cbuffer cbParams
{
    float2 NearFar;
    float4 Color;
    float Start;
    float End;
};

float4 PS(float4 p : SV_Position) : SV_Target
{
    float4 c = InputTexture.Load(int3(p.xy, 0));
    float d = DepthTexture.Load(int3(p.xy, 0)).r;
    float z = NearFar.x * NearFar.y / (NearFar.y - d * (NearFar.y - NearFar.x));
    float f = saturate((z - Start) / max(End - Start, 0.0001)) * Color.a;
    return float4(lerp(c.rgb, Color.rgb, f), c.a);
}

technique11 SimpleFog
{
    pass P0
    {
        SetPixelShader(CompileShader(ps_5_0, PS()));
    }
}
