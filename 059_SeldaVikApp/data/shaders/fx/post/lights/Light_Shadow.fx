// One deferred light a full-screen pass (DefferedLights): a directional light (LIGHT_TYPE 3, light
// LightIndex of DIRECTIONALLIGHTBUFFER) or a spot light (LIGHT_TYPE 2, SPOTLIGHTBUFFER), shadowed
// from SHADOWMAPTEXTURE (seen through tLV/tLVP) with ENABLE_SHADOWS. The lighting model is the class
// bound to "brdf" (eBDRF's name).

#ifndef LIGHT_TYPE
#define LIGHT_TYPE 3
#endif

struct DirectionalLight
{
    float3 Direction;
    float AOFactor;
    float3 Color;
};

struct SpotLight
{
    float3 Position;
    float AttenuationStart;
    float3 Color;
    float AttenuationEnd;
    float3 Direction;
    float Fov;
    float FovDecay;
};

interface iBRDF
{
    float3 Shade(float3 normal, float3 lightDirection, float3 lightColor);
};

class Phong : iBRDF
{
    float3 Shade(float3 normal, float3 lightDirection, float3 lightColor)
    {
        return lightColor * saturate(dot(normal, lightDirection));
    }
};

iBRDF brdf;
Phong phong;

Texture2D AlbedoTexture : ALBEDOTEXTURE;
Texture2D NormalsTexture : NORMALSTEXTURE;
Texture2D<float> DepthTexture : DEPTHTEXTURE;
#if LIGHT_TYPE == 2
StructuredBuffer<SpotLight> SpotLightBuffer : SPOTLIGHTBUFFER;
Texture2D<float> ShadowMapTexture : SHADOWMAPTEXTURE;
#else
StructuredBuffer<DirectionalLight> DirectionalLightBuffer : DIRECTIONALLIGHTBUFFER;
Texture2D<float> ShadowMapTexture[4] : SHADOWMAPTEXTURE;
#endif

SamplerState ShadowSampler
{
    Filter = MIN_MAG_MIP_POINT;
    AddressU = Clamp;
    AddressV = Clamp;
};

cbuffer cbLight
{
    float4x4 tIV;
    float4x4 tP;
    float4x4 tLV;
    float4x4 tLVP;
    int LightIndex;
    float bias;
    float ShadowStrength;
    float SunWidth;
};

float4 PS(float4 p : SV_Position, float2 uv : TEXCOORD0) : SV_Target
{
    float3 n = NormalsTexture.Load(int3(p.xy, 0)).xyz;
#if LIGHT_TYPE == 2
    SpotLight light = SpotLightBuffer[LightIndex];
#else
    DirectionalLight light = DirectionalLightBuffer[LightIndex];
#endif
    float3 color = brdf.Shade(n, -light.Direction, light.Color);
#if ENABLE_SHADOWS == 1
    float d = DepthTexture.Load(int3(p.xy, 0));
    float4 lp = mul(mul(float4(uv * 2 - 1, d, 1), tIV), tLVP);
    float2 suv = lp.xy / lp.w * float2(0.5, -0.5) + 0.5;
#if LIGHT_TYPE == 2
    float occluder = ShadowMapTexture.SampleLevel(ShadowSampler, suv, 0);
#else
    float occluder = ShadowMapTexture[0].SampleLevel(ShadowSampler, suv, 0);
#endif
    color *= lerp(1, lp.z / lp.w - bias > occluder ? 0 : 1, ShadowStrength);
#endif
    return float4(AlbedoTexture.Load(int3(p.xy, 0)).rgb * color, 1);
}

technique11 Light
{
    pass P0
    {
        SetPixelShader(CompileShader(ps_5_0, PS()));
    }
}
