// Spline material (EvveTo.Nodes.Materials.SPlineMaterialNode): one patch a spline segment
// (VERTEXPERSPLINE segments a spline), tessellated by TESSELATIONFACTOR into a line through the
// spline's CONTROLPOINTSPERSPLINE control points from CONTROLPOINTSBUFFER. Plainest form: the
// control points joined by straight pieces (no tube by RADIUS or SPLINERADIUSBUFFER).

StructuredBuffer<float3> ControlPointsBuffer : CONTROLPOINTSBUFFER;
StructuredBuffer<float> SplineRadiusBuffer : SPLINERADIUSBUFFER;

cbuffer cbMaterial
{
    float4x4 tVP : VIEWPROJECTION;
    float4x4 tW : WORLD;
    float4 cAmb : COLOR = float4(1, 1, 1, 1);
    float roughness : ROUGHNESS;
    float reflectivity : REFLECTIVITY;
    bool invnorm : INVERTNORMAL;
    float TessFactor : TESSELATIONFACTOR = 6.4;
    int VertexPerSpline : VERTEXPERSPLINE = 1;
    int ControlPointsPerSpline : CONTROLPOINTSPERSPLINE = 2;
    bool UseRadius : USERADIUS;
    float Radius : RADIUS = 0.05;
};

struct ControlPoint
{
    uint id : SEGMENTID;
};

struct PatchConstants
{
    float edges[2] : SV_TessFactor;
};

struct VSOut
{
    float4 position : SV_Position;
    float4 color : COLOR0;
};

ControlPoint VS(uint vid : SV_VertexID)
{
    ControlPoint output;
    output.id = vid;
    return output;
}

PatchConstants HSConstants(InputPatch<ControlPoint, 1> patch)
{
    PatchConstants output;
    output.edges[0] = 1;
    output.edges[1] = clamp(TessFactor, 1, 64);
    return output;
}

[domain("isoline")]
[partitioning("integer")]
[outputtopology("line")]
[outputcontrolpoints(1)]
[patchconstantfunc("HSConstants")]
ControlPoint HS(InputPatch<ControlPoint, 1> patch, uint id : SV_OutputControlPointID)
{
    return patch[0];
}

[domain("isoline")]
VSOut DS(PatchConstants constants, float2 uv : SV_DomainLocation, const OutputPatch<ControlPoint, 1> patch)
{
    uint perspline = max(VertexPerSpline, 1);
    uint cpcount = max(ControlPointsPerSpline, 2);
    uint spline = patch[0].id / perspline;
    float t = ((patch[0].id % perspline) + uv.x) / perspline * (cpcount - 1);
    uint i0 = min((uint)t, cpcount - 2);
    float3 p = lerp(ControlPointsBuffer[spline * cpcount + i0], ControlPointsBuffer[spline * cpcount + i0 + 1], t - i0);
    VSOut output;
    output.position = mul(mul(float4(p, 1), tW), tVP);
    output.color = cAmb;
    return output;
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
        SetHullShader(CompileShader(hs_5_0, HS()));
        SetDomainShader(CompileShader(ds_5_0, DS()));
        SetPixelShader(CompileShader(ps_5_0, PS_MRT()));
    }
}

technique11 RenderForward
{
    pass P0
    {
        SetVertexShader(CompileShader(vs_5_0, VS()));
        SetHullShader(CompileShader(hs_5_0, HS()));
        SetDomainShader(CompileShader(ds_5_0, DS()));
        SetPixelShader(CompileShader(ps_5_0, PS_Color()));
    }
}

technique11 RenderShadow
{
    pass P0
    {
        SetVertexShader(CompileShader(vs_5_0, VS()));
        SetHullShader(CompileShader(hs_5_0, HS()));
        SetDomainShader(CompileShader(ds_5_0, DS()));
        SetPixelShader(CompileShader(ps_5_0, PS_Shadow()));
    }
}
