// Point lights from a buffer (EvveTo.Nodes.Deffered.MultiPointLightNode): one point a light, drawn with
// the light's colour at its projected position, added onto the current target.

struct PointLight
{
    float3 Position;
    float AttenuationStart;
    float3 Color;
    float AttenuationEnd;
};

StructuredBuffer<PointLight> PointLightBuffer : POINTLIGHTBUFFER;

cbuffer cbCamera
{
    float4x4 tVP : VIEWPROJECTION;
};

struct VSOut
{
    float4 position : SV_Position;
    float3 color : COLOR0;
};

VSOut VS(uint id : SV_VertexID)
{
    VSOut o;
    PointLight light = PointLightBuffer[id];
    o.position = mul(float4(light.Position, 1), tVP);
    o.color = light.Color;
    return o;
}

float4 PS(VSOut input) : SV_Target
{
    return float4(input.color, 1);
}

technique11 MultiPointLight
{
    pass P0
    {
        SetVertexShader(CompileShader(vs_5_0, VS()));
        SetPixelShader(CompileShader(ps_5_0, PS()));
    }
}
