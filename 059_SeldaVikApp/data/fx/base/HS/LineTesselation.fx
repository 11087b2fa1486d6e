// Plainest source for the entry points its [ShaderDescriptor] users load; bodies are pass-throughs.

struct VSOut
{
    float4 position : SV_Position;
};

struct PatchConstants
{
    float edges[2] : SV_TessFactor;
};

PatchConstants PatchConstantsOfHS(InputPatch<VSOut, 2> patch)
{
    PatchConstants output = (PatchConstants)1;
    return output;
}

[domain("isoline")]
[partitioning("integer")]
[outputtopology("line")]
[outputcontrolpoints(2)]
[patchconstantfunc("PatchConstantsOfHS")]
VSOut HS(InputPatch<VSOut, 2> patch, uint pointId : SV_OutputControlPointID)
{
    return patch[pointId];
}
