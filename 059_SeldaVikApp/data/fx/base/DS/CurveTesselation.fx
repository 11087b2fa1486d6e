// Plainest source for the entry points its [ShaderDescriptor] users load; bodies are pass-throughs.

struct VSOut
{
    float4 position : SV_Position;
};

struct PatchConstants
{
    float edges[2] : SV_TessFactor;
};


[domain("isoline")]
VSOut DS(PatchConstants constants, float2 location : SV_DomainLocation, const OutputPatch<VSOut, 2> patch)
{
    return patch[0];
}
