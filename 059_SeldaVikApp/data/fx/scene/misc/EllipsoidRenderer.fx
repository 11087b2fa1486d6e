// Plainest source for the entry points its [ShaderDescriptor] users load (Flex fluid ellipsoids);
// bodies are pass-throughs. POSITION_FLOAT4 picks the position element the vertex shader reads.

struct VSOut
{
    float4 position : SV_Position;
};

VSOut VS(uint vertexId : SV_VertexID)
{
    VSOut output = (VSOut)0;
    return output;
}

[maxvertexcount(1)]
void GS(point VSOut input[1], inout PointStream<VSOut> output)
{
    output.Append(input[0]);
}

float4 PS(VSOut input) : SV_Target
{
    return 0;
}
