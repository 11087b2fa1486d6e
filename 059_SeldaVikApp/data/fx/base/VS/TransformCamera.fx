// Plainest source for the camera-transformed vertex shaders (014 DefaultShaders): position (and
// texture coordinates or colour) moved by the object and camera matrices.

cbuffer cbCamera : register(b0)
{
    float4x4 viewProjection;
};

cbuffer cbObject : register(b1)
{
    float4x4 world;
    float4x4 uvTransform;
};

struct VSOutTexture
{
    float4 position : SV_Position;
    float2 uv : TEXCOORD0;
};

struct VSOutColor
{
    float4 position : SV_Position;
    float4 color : COLOR0;
};

struct VSOutColorTexture
{
    float4 position : SV_Position;
    float4 color : COLOR0;
    float2 uv : TEXCOORD0;
};

float4 VS_Position(float3 position : POSITION) : SV_Position
{
    return mul(mul(float4(position, 1), world), viewProjection);
}

VSOutTexture VS_Position_Texture(float3 position : POSITION, float2 uv : TEXCOORD0)
{
    VSOutTexture output;
    output.position = mul(mul(float4(position, 1), world), viewProjection);
    output.uv = uv;
    return output;
}

VSOutTexture VS_Position_Texture_TransformUV(float3 position : POSITION, float2 uv : TEXCOORD0)
{
    VSOutTexture output;
    output.position = mul(mul(float4(position, 1), world), viewProjection);
    output.uv = mul(float4(uv, 0, 1), uvTransform).xy;
    return output;
}

VSOutColor VS_Position_Color(float3 position : POSITION, float4 color : COLOR0)
{
    VSOutColor output;
    output.position = mul(mul(float4(position, 1), world), viewProjection);
    output.color = color;
    return output;
}

VSOutColorTexture VS_Position_Color_Texture(float3 position : POSITION, float4 color : COLOR0, float2 uv : TEXCOORD0)
{
    VSOutColorTexture output;
    output.position = mul(mul(float4(position, 1), world), viewProjection);
    output.color = color;
    output.uv = uv;
    return output;
}
