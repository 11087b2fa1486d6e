// Plainest source for the entry points its [ShaderDescriptor] users load (Flex fluid depth blur);
// bodies are pass-throughs.

struct VSOut
{
    float4 position : SV_Position;
};

float4 PS(VSOut input) : SV_Target
{
    return 0;
}
