// Hbao post unit (EvveTo.PostProcessing.Hbao): ambient occlusion from the depth buffer (horizon based): the input is darkened where neighbouring depths occlude, by Intensity within Radius.

Texture2D InputTexture : INPUTTEXTURE;
Texture2D<float> DepthTexture : DEPTHTEXTURE;

cbuffer cbParams
{
    float2 NearFar;
    float Radius;
    float Intensity;
};

float4 PS(float4 p : SV_Position) : SV_Target
{
    float4 c = InputTexture.Load(int3(p.xy, 0));
    float d = DepthTexture.Load(int3(p.xy, 0)).r;
    float ao = 0;
    int r = max(1, (int)(Radius * 16));
    ao += saturate(d - DepthTexture.Load(int3(p.xy + int2(r, 0), 0)).r);
    ao += saturate(d - DepthTexture.Load(int3(p.xy - int2(r, 0), 0)).r);
    ao += saturate(d - DepthTexture.Load(int3(p.xy + int2(0, r), 0)).r);
    ao += saturate(d - DepthTexture.Load(int3(p.xy - int2(0, r), 0)).r);
    float occlusion = saturate(1 - ao * NearFar.y * Intensity);
    return float4(c.rgb * occlusion, c.a);
}

technique11 Hbao
{
    pass P0
    {
        SetPixelShader(CompileShader(ps_5_0, PS()));
    }
}
