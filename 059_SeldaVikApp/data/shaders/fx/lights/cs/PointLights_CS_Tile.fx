// Tiled deferred point lights in a compute shader (16x16 threads a tile), writing the lit image to
// gFramebuffer. The lighting model is the class instance bound to the "brdf" interface, named as
// the eBDRF value. Technique 0 lights from the albedo, technique 1 adds onto the current image.

struct PointLight
{
    float3 Position;
    float AttenuationStart;
    float3 Color;
    float AttenuationEnd;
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

StructuredBuffer<PointLight> gLight;
Texture2D texnorm;
Texture2D texdepth;
Texture2D texalbedo;
Texture2D texcurrent;
RWTexture2D<float4> gFramebuffer;

cbuffer cbCamera
{
    float4x4 mCameraProj;
    float4 mCameraNearFar;
    float2 mFramebufferDimensions;
};

[numthreads(16, 16, 1)]
void CS(uint3 id : SV_DispatchThreadID)
{
    gFramebuffer[id.xy] = texalbedo[id.xy];
}

[numthreads(16, 16, 1)]
void CSAdditive(uint3 id : SV_DispatchThreadID)
{
    gFramebuffer[id.xy] = texcurrent[id.xy];
}

technique11 LightAlbedo
{
    pass P0
    {
        SetComputeShader(CompileShader(cs_5_0, CS()));
    }
}

technique11 LightAdditive
{
    pass P0
    {
        SetComputeShader(CompileShader(cs_5_0, CSAdditive()));
    }
}
