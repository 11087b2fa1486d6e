// Plainest source for the entry points its [ShaderDescriptor] users load; bodies are pass-throughs.

struct VSOut
{
    float4 position : SV_Position;
};

[maxvertexcount(1)]
void GS_Line(point VSOut input[1], inout PointStream<VSOut> output)
{
    output.Append(input[0]);
}

[maxvertexcount(1)]
void GS_PointFromTo(point VSOut input[1], inout PointStream<VSOut> output)
{
    output.Append(input[0]);
}
