// Plainest source for the entry points its [ShaderDescriptor] users load; bodies are pass-throughs.

struct VSOut
{
    float4 position : SV_Position;
};

struct PatchConstants
{
    float edges[3] : SV_TessFactor;
    float inside : SV_InsideTessFactor;
};

VSOut VS(uint vertexId : SV_VertexID)
{
    VSOut output = (VSOut)0;
    output.position = float4(0, 0, 0, 1);
    return output;
}

PatchConstants PatchConstantsOfHS(InputPatch<VSOut, 3> patch)
{
    PatchConstants output = (PatchConstants)1;
    return output;
}

[domain("tri")]
[partitioning("integer")]
[outputtopology("triangle_cw")]
[outputcontrolpoints(3)]
[patchconstantfunc("PatchConstantsOfHS")]
VSOut HS(InputPatch<VSOut, 3> patch, uint pointId : SV_OutputControlPointID)
{
    return patch[pointId];
}

[domain("tri")]
VSOut DS(PatchConstants constants, float3 location : SV_DomainLocation, const OutputPatch<VSOut, 3> patch)
{
    return patch[0];
}

[maxvertexcount(3)]
void GS(triangle VSOut input[3], inout TriangleStream<VSOut> stream)
{
    for (int i = 0; i < 3; i++)
        stream.Append(input[i]);
}

float4 PS(VSOut input) : SV_Target
{
    return 1;
}
