// Plainest source for the cube map pixel shader (014 DefaultShaders): the cube texture in the
// direction of the object-space position.

TextureCube inputTexture : register(t0);
SamplerState linearSampler : register(s0);

struct VSOut
{
    float4 position : SV_Position;
    float3 objectPosition : TEXCOORD0;
};

float4 PS(VSOut input) : SV_Target
{
    return inputTexture.Sample(linearSampler, input.objectPosition);
}
