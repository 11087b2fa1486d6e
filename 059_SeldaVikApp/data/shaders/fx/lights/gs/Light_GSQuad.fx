// Deferred point lights drawn as screen quads expanded from the light buffer by a geometry shader.
// MultiLightGSSettings compiles it once per LIGHT_TYPE (0..4), with USE_INTERFACE 0; technique 0
// lights from the albedo, technique 1 adds onto the current image.

struct PointLight
{
    float3 Position;
    float AttenuationStart;
    float3 Color;
    float AttenuationEnd;
};

StructuredBuffer<PointLight> LightBuffer : LIGHTBUFFER;
Texture2D NormalsTexture : NORMALSTEXTURE;
Texture2D DepthTexture : DEPTHTEXTURE;
Texture2D AlbedoTexture : ALBEDOTEXTURE;
Texture2D texalbedo;
Texture2D texcurrent;

cbuffer cbCamera
{
    float4x4 mCameraProj;
    float4 mCameraNearFar;
};

struct VSOutput
{
    uint lightIndex : LIGHTINDEX;
};

struct GSOutput
{
    float4 position : SV_Position;
    uint lightIndex : LIGHTINDEX;
};

VSOutput VS(uint vertexId : SV_VertexID)
{
    VSOutput output;
    output.lightIndex = vertexId;
    return output;
}

[maxvertexcount(4)]
void GS(point VSOutput input[1], inout TriangleStream<GSOutput> stream)
{
    GSOutput output;
    output.lightIndex = input[0].lightIndex;
    output.position = float4(-1, 1, 0, 1);
    stream.Append(output);
    output.position = float4(1, 1, 0, 1);
    stream.Append(output);
    output.position = float4(-1, -1, 0, 1);
    stream.Append(output);
    output.position = float4(1, -1, 0, 1);
    stream.Append(output);
}

float4 PS(GSOutput input) : SV_Target
{
    return float4(LightBuffer[input.lightIndex].Color, 1);
}

float4 PSAdditive(GSOutput input) : SV_Target
{
    return float4(LightBuffer[input.lightIndex].Color, 1);
}

technique11 LightAlbedo
{
    pass P0
    {
        SetVertexShader(CompileShader(vs_5_0, VS()));
        SetGeometryShader(CompileShader(gs_5_0, GS()));
        SetPixelShader(CompileShader(ps_5_0, PS()));
    }
}

technique11 LightAdditive
{
    pass P0
    {
        SetVertexShader(CompileShader(vs_5_0, VS()));
        SetGeometryShader(CompileShader(gs_5_0, GS()));
        SetPixelShader(CompileShader(ps_5_0, PSAdditive()));
    }
}
