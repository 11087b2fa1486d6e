// Plainest source for the entry points its [ShaderDescriptor] users load; bodies are pass-throughs.

struct VSOut
{
    float4 position : SV_Position;
};

VSOut VS(float4 position : POSITION)
{
    VSOut output;
    output.position = position;
    return output;
}

[maxvertexcount(1)]
void GS(point VSOut input[1], inout PointStream<VSOut> stream)
{
    stream.Append(input[0]);
}

float4 PS(VSOut input) : SV_Target
{
    return 0;
}
