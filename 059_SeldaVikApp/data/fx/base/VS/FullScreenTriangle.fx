// Plainest source for the full-screen triangle vertex shaders (014 DefaultShaders): the three
// corners come from the vertex id, no vertex buffer.

cbuffer cbUvTransform : register(b0)
{
    float4x4 uvTransform;
};

struct VSOut
{
    float4 position : SV_Position;
    float2 uv : TEXCOORD0;
};

float4 VS_Position(uint id : SV_VertexID) : SV_Position
{
    float2 uv = float2((id << 1) & 2, id & 2);
    return float4(uv * float2(2, -2) + float2(-1, 1), 0, 1);
}

VSOut VS_Position_UV(uint id : SV_VertexID)
{
    VSOut output;
    output.uv = float2((id << 1) & 2, id & 2);
    output.position = float4(output.uv * float2(2, -2) + float2(-1, 1), 0, 1);
    return output;
}

VSOut VS_Position_UV_Transform(uint id : SV_VertexID)
{
    VSOut output = VS_Position_UV(id);
    output.uv = mul(float4(output.uv, 0, 1), uvTransform).xy;
    return output;
}
