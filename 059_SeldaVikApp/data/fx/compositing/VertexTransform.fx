// Plainest source for the texture-transform full-screen vertex shader: a full-screen triangle
// whose texture coordinates the texture transform (vertex constant buffer 0) moves.

cbuffer cbTextureTransform : register(b0)
{
    float4x4 textureTransform;
};

struct VSOut
{
    float4 position : SV_Position;
    float2 uv : TEXCOORD0;
};

VSOut VS(uint vertexId : SV_VertexID)
{
    VSOut output;
    float2 uv = float2((vertexId << 1) & 2, vertexId & 2);
    output.position = float4(uv * float2(2, -2) + float2(-1, 1), 0, 1);
    output.uv = mul(float4(uv, 0, 1), textureTransform).xy;
    return output;
}
