// Plainest source for the entry points its [ShaderDescriptor] users load; bodies are pass-throughs.

struct VSOut
{
    float4 position : SV_Position;
};

VSOut VS(uint vertexId : SV_VertexID)
{
    VSOut output = (VSOut)0;
    output.position = float4(0, 0, 0, 1);
    return output;
}
