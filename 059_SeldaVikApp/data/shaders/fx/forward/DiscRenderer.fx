// Disc renderer (flt.dx11.sg.fmat.discrenderer, DiscRendererNode): one patch control point a disc
// from DataBuffer (the DiscData of each enabled disc descriptor), tessellated into a ring of
// `resolution` segments at the disc's position and scale, coloured from ColorBuffer (the connected
// palette, else one white entry) by the disc's ColorID.

float4x4 tVP : VIEWPROJECTION;
float4x4 tW : WORLD;

struct DiscData
{
    float3 Position;
    float Scale;
    int ColorID;
    float phase;
    float cycles;
    float innerradius;
    bool flat;
    int resolution;
};

StructuredBuffer<DiscData> DataBuffer;
StructuredBuffer<float4> ColorBuffer;

struct ControlPoint
{
    float3 position : POSITION;
    float scale : SCALE;
    float4 color : COLOR0;
    float resolution : RESOLUTION;
};

struct PatchConstants
{
    float edges[2] : SV_TessFactor;
};

struct PSIn
{
    float4 pos : SV_Position;
    float4 color : COLOR0;
};

ControlPoint VS(uint vid : SV_VertexID)
{
    DiscData disc = DataBuffer[vid];
    uint count, stride;
    ColorBuffer.GetDimensions(count, stride);
    ControlPoint output;
    output.position = disc.Position;
    output.scale = disc.Scale;
    output.color = ColorBuffer[(uint)disc.ColorID % count];
    output.resolution = clamp(disc.resolution, 3, 64);
    return output;
}

PatchConstants HSConstants(InputPatch<ControlPoint, 1> patch)
{
    PatchConstants output;
    output.edges[0] = 1;
    output.edges[1] = patch[0].resolution;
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
PSIn DS(PatchConstants constants, float2 uv : SV_DomainLocation, const OutputPatch<ControlPoint, 1> patch)
{
    float angle = uv.x * 6.2831853;
    float3 p = patch[0].position + patch[0].scale * float3(cos(angle), sin(angle), 0);
    PSIn output;
    output.pos = mul(mul(float4(p, 1), tW), tVP);
    output.color = patch[0].color;
    return output;
}

float4 PS(PSIn input) : SV_Target
{
    return input.color;
}

technique11 Render
{
    pass P0
    {
        SetVertexShader(CompileShader(vs_5_0, VS()));
        SetHullShader(CompileShader(hs_5_0, HS()));
        SetDomainShader(CompileShader(ds_5_0, DS()));
        SetPixelShader(CompileShader(ps_5_0, PS()));
    }
}
