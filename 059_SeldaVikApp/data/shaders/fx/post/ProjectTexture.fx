// ProjectTexture post unit (EvveTo.PostProcessing.ProjectTexture): rebuilds each pixel's world
// position from the scene depth and projects ProjectedTexture onto it through the projector.

Texture2D<float> DepthTexture : DEPTHTEXTURE;
Texture2D ProjectedTexture : PROJECTEDTEXTURE;
SamplerState LinearSampler { Filter = MIN_MAG_MIP_LINEAR; AddressU = Clamp; AddressV = Clamp; };

cbuffer cbParams
{
    float4x4 InverseViewProjection;
    float4x4 ProjectorViewProjection;
    float MaximumZ;
    float4 OtherColor;
    float2 TargetSize;
};

float4 PS(float4 p : SV_Position) : SV_Target
{
    float d = DepthTexture.Load(int3(p.xy, 0));
    float2 uv = p.xy / TargetSize;
    float4 world = mul(float4(uv.x * 2 - 1, 1 - uv.y * 2, d, 1), InverseViewProjection);
    world /= world.w;
    float4 proj = mul(world, ProjectorViewProjection);
    proj.xyz /= proj.w;
    float2 puv = float2(proj.x * 0.5 + 0.5, 0.5 - proj.y * 0.5);
    if (proj.w <= 0 || proj.w > MaximumZ || any(puv < 0) || any(puv > 1))
    {
        return OtherColor;
    }
    return ProjectedTexture.Sample(LinearSampler, puv);
}

technique11 ProjectTexture
{
    pass P0
    {
        SetPixelShader(CompileShader(ps_5_0, PS()));
    }
}
