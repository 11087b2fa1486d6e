// Plainest source for the entry points its [ShaderDescriptor] users load; bodies are pass-throughs.

struct VSOut
{
    float4 position : SV_Position;
};

VSOut VS_Sprite(uint vertexId : SV_VertexID)
{
    VSOut output = (VSOut)0;
    return output;
}

[maxvertexcount(1)]
void GS_Sprite(point VSOut input[1], inout PointStream<VSOut> output)
{
    output.Append(input[0]);
}

float4 PS_AppendSprites(VSOut input) : SV_Target
{
    return 0;
}

float4 PS_Sprite(VSOut input) : SV_Target
{
    return 0;
}
