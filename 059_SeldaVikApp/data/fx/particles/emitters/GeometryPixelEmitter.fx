// Plainest source for the entry points its [ShaderDescriptor] users load; bodies are pass-throughs.

struct VSIn
{
    float3 position : POSITION;
#ifdef MODEL_HAS_TEXCOORD
    float2 texCoord : TEXCOORD0;
#endif
};

struct VSOut
{
    float4 position : SV_Position;
};

void PS(VSOut input)
{
}

VSOut VS(VSIn input)
{
    VSOut output;
    output.position = float4(input.position, 1);
    return output;
}
