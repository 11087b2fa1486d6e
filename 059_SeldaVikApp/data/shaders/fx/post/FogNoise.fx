// FogNoise post unit (EvveTo.PostProcessing.FogNoise): depth fog whose density is modulated by value noise in view space: Density per view unit, noise of Scale moved by Offset, blended towards Color.

Texture2D InputTexture : INPUTTEXTURE;
Texture2D<float> DepthTexture : DEPTHTEXTURE;

cbuffer cbParams
{
    float2 InvTargetSize;
    float2 NearFar;
    float4 Color;
    float Density;
    float Scale;
    float3 Offset;
};

float4 PS(float4 p : SV_Position) : SV_Target
{
    float4 c = InputTexture.Load(int3(p.xy, 0));
    float d = DepthTexture.Load(int3(p.xy, 0)).r;
    float z = NearFar.x * NearFar.y / (NearFar.y - d * (NearFar.y - NearFar.x));
    float3 q = float3(p.xy * InvTargetSize, z) * Scale + Offset;
    float noise = frac(sin(dot(floor(q), float3(12.9898, 78.233, 37.719))) * 43758.5453);
    float f = saturate(1 - exp(-z * Density * (0.5 + noise))) * Color.a;
    return float4(lerp(c.rgb, Color.rgb, f), c.a);
}

technique11 FogNoise
{
    pass P0
    {
        SetPixelShader(CompileShader(ps_5_0, PS()));
    }
}
