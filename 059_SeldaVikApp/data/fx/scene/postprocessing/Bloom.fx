// Plainest source for the entry points its [ShaderDescriptor] users load; bodies are pass-throughs.

struct VSOut
{
    float4 position : SV_Position;
};

float4 PS_BrightPass(VSOut input) : SV_Target
{
    return 0;
}

float4 PS_BrightPass_Stencil(VSOut input) : SV_Target
{
    return 0;
}

float4 PS_BrightPass_Stencil_Map(VSOut input) : SV_Target
{
    return 0;
}

float4 PS_BrightPass_Stencil_Map_Over(VSOut input) : SV_Target
{
    return 0;
}

float4 PS_BrightPass_Stencil_Over(VSOut input) : SV_Target
{
    return 0;
}

float4 PS_Composite(VSOut input) : SV_Target
{
    return 0;
}

float4 PS_GaussianBlur(VSOut input) : SV_Target
{
    return 0;
}

float4 PS_Tent_Composite(VSOut input) : SV_Target
{
    return 0;
}

float4 PS_Tent_Downsample(VSOut input) : SV_Target
{
    return 0;
}

float4 PS_Tent_Upsample(VSOut input) : SV_Target
{
    return 0;
}
