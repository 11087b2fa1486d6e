// Host of the TesselatorFunc hybrid generator (EffectManager host "modifiers.hybrid.Tesselator",
// AbstractHybridGeneratorNode): plainest form. Each triangle of the input geometry is one patch
// (three control points); the domain shader places a point on it (or the connected triangle point
// function's point), moves it along the normal by the connected displace function, and the pixel
// shader appends it to the position/normal buffers (UAV slots 1 and 2) and the index buffer (slot 3).
// The library code connected to the node is spliced in at the include markers.

#include <subshaders.fxh>

RWStructuredBuffer<float3> PositionBuffer : register(u1);
RWStructuredBuffer<float3> NormalsBuffer : register(u2);
AppendStructuredBuffer<uint3> IndexBuffer : register(u3);

struct VSIn
{
    float4 pos : POSITION;
    float3 norm : NORMAL;
};

struct HSIn
{
    float3 pos : POSITION;
    float3 norm : NORMAL;
};

struct HSConst
{
    float edges[3] : SV_TessFactor;
    float inside : SV_InsideTessFactor;
};

struct DSOut
{
    float4 pos : SV_Position;
    float3 p : POSITION;
    float3 n : NORMAL;
};

HSIn VS(VSIn input)
{
    HSIn output;
    output.pos = input.pos.xyz;
    output.norm = input.norm;
    return output;
}

HSConst HSPatch(InputPatch<HSIn, 3> patch)
{
    HSConst output;
    output.edges[0] = 1;
    output.edges[1] = 1;
    output.edges[2] = 1;
    output.inside = 1;
    return output;
}

[domain("tri")]
[partitioning("integer")]
[outputtopology("triangle_cw")]
[outputcontrolpoints(3)]
[patchconstantfunc("HSPatch")]
HSIn HS(InputPatch<HSIn, 3> patch, uint i : SV_OutputControlPointID)
{
    return patch[i];
}

[domain("tri")]
DSOut DS(HSConst input, float3 tri : SV_DomainLocation, const OutputPatch<HSIn, 3> patch)
{
#ifdef USE_POINT
    #include <pointfunction.fxh>
#else
    float3 p = patch[0].pos * tri.x + patch[1].pos * tri.y + patch[2].pos * tri.z;
#endif
    float3 n = normalize(patch[0].norm * tri.x + patch[1].norm * tri.y + patch[2].norm * tri.z);
    uint iv = 0;
    float dispamount = 0;
#ifdef USE_DISPLACER
    #include <dispfunction.fxh>
#endif
    DSOut output;
    output.p = p + n * dispamount;
    output.n = n;
    output.pos = float4(0, 0, 0, 1);
    return output;
}

void PS(DSOut input)
{
    uint index = PositionBuffer.IncrementCounter();
    PositionBuffer[index] = input.p;
    NormalsBuffer[index] = input.n;
    if (index % 3 == 2)
    {
        IndexBuffer.Append(uint3(index - 2, index - 1, index));
    }
}

technique11 Process
{
    pass P0
    {
        SetVertexShader(CompileShader(vs_5_0, VS()));
        SetHullShader(CompileShader(hs_5_0, HS()));
        SetDomainShader(CompileShader(ds_5_0, DS()));
        SetPixelShader(CompileShader(ps_5_0, PS()));
    }
}
