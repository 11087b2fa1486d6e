// Plainest source for the object-space vertex shader (014 DefaultShaders, cube map pipeline): the
// position moved by the camera, its object-space position kept for the pixel shader.

cbuffer cbCamera : register(b0)
{
    float4x4 viewProjection;
};

cbuffer cbObject : register(b1)
{
    float4x4 world;
};

struct VSOut
{
    float4 position : SV_Position;
    float3 objectPosition : TEXCOORD0;
};

VSOut VS_Object(float3 position : POSITION)
{
    VSOut output;
    output.position = mul(mul(float4(position, 1), world), viewProjection);
    output.objectPosition = position;
    return output;
}
