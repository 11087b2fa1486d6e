// Plainest source for the entry points its [ShaderDescriptor] users load; bodies are pass-throughs.

struct VSOut
{
    float4 position : SV_Position;
};

float4 PS_Advect(VSOut input) : SV_Target
{
    return 0;
}

float4 PS_Buoyancy(VSOut input) : SV_Target
{
    return 0;
}

float4 PS_SubtractGradient(VSOut input) : SV_Target
{
    return 0;
}

float4 PS_Jacobi(VSOut input) : SV_Target
{
    return 0;
}

float4 PS_Divergence(VSOut input) : SV_Target
{
    return 0;
}

float4 PS_Emit_SOA(VSOut input) : SV_Target
{
    return 0;
}

float4 PS_Emit_Packed(VSOut input) : SV_Target
{
    return 0;
}
