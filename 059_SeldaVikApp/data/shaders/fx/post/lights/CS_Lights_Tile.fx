// Tiled deferred lights in a compute shader (DefferedLights, 16x16 threads a tile): point lights
// (LIGHT_TYPE 1, from POINTLIGHTBUFFER, or from cbLightData with LIGHT_STORAGE_CB) or spot lights
// (LIGHT_TYPE 2, SPOTLIGHTBUFFER) light the albedo into BACKBUFFER; with LIGHT_ACCUMULATE the result
// adds onto ACCUMULATIONTEXTURE. The lighting model is the class bound to "brdf" (eBDRF's name).

#ifndef LIGHT_TYPE
#define LIGHT_TYPE 1
#endif

struct PointLight
{
    float3 Position;
    float AttenuationStart;
    float3 Color;
    float AttenuationEnd;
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
Texture2D AccumulationTexture : ACCUMULATIONTEXTURE;
RWTexture2D<float4> OutputTexture : BACKBUFFER;

#if LIGHT_TYPE == 2
StructuredBuffer<SpotLight> SpotLightBuffer : SPOTLIGHTBUFFER;
#elif LIGHT_STORAGE_CB == 1
cbuffer cbLightData
{
    PointLight PointLights[1024];
};
#else
StructuredBuffer<PointLight> PointLightBuffer : POINTLIGHTBUFFER;
#endif

cbuffer cbCamera
{
    float4x4 tP;
    float4 mCameraNearFar;
    int LightCount : LIGHTCOUNT;
    float2 TargetSize : TARGETSIZE;
};

[numthreads(16, 16, 1)]
void CS(uint3 id : SV_DispatchThreadID)
{
    float3 light = 0;
    float3 n = NormalsTexture[id.xy].xyz;
    for (int i = 0; i < LightCount; i++)
    {
#if LIGHT_TYPE == 2
        light += brdf.Shade(n, -SpotLightBuffer[i].Direction, SpotLightBuffer[i].Color);
#elif LIGHT_STORAGE_CB == 1
        light += brdf.Shade(n, normalize(PointLights[i].Position), PointLights[i].Color);
#else
        light += brdf.Shade(n, normalize(PointLightBuffer[i].Position), PointLightBuffer[i].Color);
#endif
    }
    float4 result = float4(AlbedoTexture[id.xy].rgb * light, 1);
#if LIGHT_ACCUMULATE == 1
    result.rgb += AccumulationTexture[id.xy].rgb;
#endif
    OutputTexture[id.xy] = result;
}

technique11 Lights
{
    pass P0
    {
        SetComputeShader(CompileShader(cs_5_0, CS()));
    }
}
