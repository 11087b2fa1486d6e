// Specular light of point lights in a compute shader (Specularizer, 16x16 threads a tile): the
// highlights of POINTLIGHTBUFFER's lights on the albedo, seen from the camera (view-space normals
// and depth), written to BACKBUFFER; with LIGHT_ACCUMULATE added onto ACCUMULATIONTEXTURE.

struct PointLight
{
    float3 Position;
    float AttenuationStart;
    float3 Color;
    float AttenuationEnd;
};

Texture2D AlbedoTexture : ALBEDOTEXTURE;
Texture2D NormalsTexture : NORMALSTEXTURE;
Texture2D<float> DepthTexture : DEPTHTEXTURE;
Texture2D AccumulationTexture : ACCUMULATIONTEXTURE;
StructuredBuffer<PointLight> PointLightBuffer : POINTLIGHTBUFFER;
RWTexture2D<float4> OutputTexture : BACKBUFFER;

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
    float3 n = normalize(NormalsTexture[id.xy].xyz);
    float d = DepthTexture[id.xy];
    float z = mCameraNearFar.x * mCameraNearFar.y / (mCameraNearFar.y - d * (mCameraNearFar.y - mCameraNearFar.x));
    float2 ndc = (id.xy + 0.5) / TargetSize * float2(2, -2) + float2(-1, 1);
    float3 p = float3(ndc.x * z / tP._11, ndc.y * z / tP._22, z);
    float3 specular = 0;
    for (int i = 0; i < LightCount; i++)
    {
        PointLight light = PointLightBuffer[i];
        float3 l = light.Position - p;
        float dist = length(l);
        float atten = 1 - saturate((dist - light.AttenuationStart) / max(light.AttenuationEnd - light.AttenuationStart, 0.0001));
        float3 h = normalize(normalize(l) + normalize(-p));
        specular += light.Color * pow(saturate(dot(n, h)), 32) * atten;
    }
    float4 result = float4(AlbedoTexture[id.xy].rgb * specular, 1);
#if LIGHT_ACCUMULATE == 1
    result.rgb += AccumulationTexture[id.xy].rgb;
#endif
    OutputTexture[id.xy] = result;
}

technique11 Specular
{
    pass P0
    {
        SetComputeShader(CompileShader(cs_5_0, CS()));
    }
}
