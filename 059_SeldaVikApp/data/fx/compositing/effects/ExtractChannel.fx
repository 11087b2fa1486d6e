// Plainest source for the entry points its [ShaderDescriptor] users load; bodies are pass-throughs.

struct VSOut
{
    float4 position : SV_Position;
};

float4 PS_AllChannels(VSOut input) : SV_Target
{
    return 0;
}

float4 PS_SingleChannel(VSOut input) : SV_Target
{
    return 0;
}
