// Deferred directional light: lights the albedo from the normals and depth of the G-buffer.
// DirectionalSettings compiles it once per LIGHT_TYPE (0..4), with USE_INTERFACE 0.

Texture2D NormalsTexture : NORMALSTEXTURE;
Texture2D DepthTexture : DEPTHTEXTURE;
Texture2D AlbedoTexture : ALBEDOTEXTURE;

SamplerState PointSampler
{
    Filter = MIN_MAG_MIP_POINT;
    AddressU = Clamp;
    AddressV = Clamp;
};

cbuffer cbLight
{
    float4x4 InverseView : SCENEINVERSEVIEW;
    float4x4 Projection : SCENEPROJECTION;
    float3 LightDirection : LIGHTDIR;
    float3 LightColor : LIGHTCOLOR;
    bool InvertViewDirection : INVVDIR;
};

float4 PS(float4 position : SV_Position, float2 uv : TEXCOORD0) : SV_Target
{
    float3 normal = NormalsTexture.SampleLevel(PointSampler, uv, 0).xyz;
    float4 albedo = AlbedoTexture.SampleLevel(PointSampler, uv, 0);
    float diffuse = saturate(dot(normal, -LightDirection));
    return float4(albedo.rgb * LightColor * diffuse, albedo.a);
}

technique11 Directional
{
    pass P0
    {
        SetPixelShader(CompileShader(ps_5_0, PS()));
    }
}
