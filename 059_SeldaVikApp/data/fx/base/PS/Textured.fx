// Plainest source for the entry points its [ShaderDescriptor] users load; bodies are pass-throughs.

Texture2D inputTexture : register(t0);
SamplerState linearSampler : register(s0);

struct VSOut
{
    float4 position : SV_Position;
    float2 uv : TEXCOORD0;
};

float4 PS(VSOut input) : SV_Target
{
    return inputTexture.Sample(linearSampler, input.uv);
}

float4 PS_Constant_Multiply(VSOut input) : SV_Target
{
    return inputTexture.Sample(linearSampler, input.uv);
}

float4 PS_Vertex_Constant_Multiply(VSOut input) : SV_Target
{
    return inputTexture.Sample(linearSampler, input.uv);
}
