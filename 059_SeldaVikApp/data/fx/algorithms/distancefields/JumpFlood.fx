// Plainest source for the entry points its [ShaderDescriptor] users load; bodies are pass-throughs.

struct VSOut
{
    float4 position : SV_Position;
};

float4 PS_Edge(VSOut input) : SV_Target
{
    return 0;
}

float4 PS_Init(VSOut input) : SV_Target
{
    return 0;
}

float4 PS_Init_Invert(VSOut input) : SV_Target
{
    return 0;
}

float4 PS_JumpFlood(VSOut input) : SV_Target
{
    return 0;
}

float4 PS_Get_Unsigned(VSOut input) : SV_Target
{
    return 0;
}

float4 PS_Get_Signed_TwoPass(VSOut input) : SV_Target
{
    return 0;
}

float4 PS_Get_Signed_Edge(VSOut input) : SV_Target
{
    return 0;
}
