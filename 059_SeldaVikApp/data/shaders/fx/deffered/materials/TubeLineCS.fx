// Tube material for compute geometry (EvveTo.Nodes.Materials.TubeLineMaterialCSNode): draws the
// connected compute geometry's triangles from its position buffer. Plainest form: the triangles
// themselves in the material colour (no tube extrusion by RADIUS and edge lengths).

StructuredBuffer<float3> PositionBuffer : POSITIONBUFFER;

cbuffer cbMaterial
{
    float4x4 tVP : VIEWPROJECTION;
    float4x4 tW : WORLD;
    float4 cAmb : COLOR = float4(1, 1, 1, 1);
    float roughness : ROUGHNESS;
    float reflectivity : REFLECTIVITY;
    bool invnorm : INVERTNORMAL;
    float Radius : RADIUS = 0.05;
    float lerpFlat;
    float MinEdgeLength : MINEDGELENGTH;
    float MaxEdgeLength : MAXEDGELENGTH = 1;
};

struct VSOut
{
    float4 position : SV_Position;
    float4 color : COLOR0;
};

VSOut VS(uint id : SV_VertexID)
{
    VSOut o;
    o.position = mul(mul(float4(PositionBuffer[id], 1), tW), tVP);
    o.color = cAmb;
    return o;
}

float4 PS_Color(VSOut input) : SV_Target
{
    return input.color;
}

struct MRTOut
{
    float4 albedo : SV_Target0;
    float4 normals : SV_Target1;
};

MRTOut PS_MRT(VSOut input)
{
    MRTOut o;
    o.albedo = input.color;
    o.normals = float4(0, 0, invnorm ? 1 : -1, roughness);
    return o;
}

void PS_Shadow(VSOut input)
{
}

technique11 RenderMRT
{
    pass P0
    {
        SetVertexShader(CompileShader(vs_5_0, VS()));
        SetPixelShader(CompileShader(ps_5_0, PS_MRT()));
    }
}

technique11 RenderForward
{
    pass P0
    {
        SetVertexShader(CompileShader(vs_5_0, VS()));
        SetPixelShader(CompileShader(ps_5_0, PS_Color()));
    }
}

technique11 RenderShadow
{
    pass P0
    {
        SetVertexShader(CompileShader(vs_5_0, VS()));
        SetPixelShader(CompileShader(ps_5_0, PS_Shadow()));
    }
}
