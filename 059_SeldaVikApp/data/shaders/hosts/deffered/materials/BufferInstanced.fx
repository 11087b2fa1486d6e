// Host of the MultiFunction deferred material (ShaderManager host "deffered.materials.BufferInstanced",
// flt.dx11.sg.dmat.ibufferfunc): plainest form. Each vertex of the compute geometry, by its index,
// is drawn once an instance, moved by the instance's position. ApplyVertex sets the vertex stage,
// then RenderShadow, RenderForward or RenderMRT the pixel stage. The library code of the connected
// functions is spliced in at the subshaders marker and each function's name at its slot's marker,
// under the slot's macro (DISPLACE_VERTEX, DISPLACE_INSTANCE, VERTEX_MATERIAL, PIXEL_MATERIAL).
cbuffer cbMaterial
{
    float4x4 tVP : VIEWPROJECTION;
    float4x4 tW : WORLD;
    float4 cAmb : COLOR = float4(1, 1, 1, 1);
    float roughness : ROUGHNESS;
    float reflectivity : REFLECTIVITY;
    bool invnorm : INVERTNORMAL;
};

StructuredBuffer<float3> PositionBuffer : POSITIONBUFFER;
StructuredBuffer<float3> NormalBuffer : NORMALBUFFER;
StructuredBuffer<float3> InstancePositionBuffer : INSTANCEPOSITIONBUFFER;

#include <subshaders.fxh>

struct VSOut
{
    float4 position : SV_Position;
    float3 wpos : POSITION;
    float3 norm : NORMAL;
    float3 color : COLOR0;
    float rough : TEXCOORD0;
    float refl : TEXCOORD1;
};

VSOut VS(uint vid : SV_VertexID, uint iid : SV_InstanceID)
{
    float3 p = PositionBuffer[vid];
    float3 n = NormalBuffer[vid];
    float3 ip = InstancePositionBuffer[iid];
#ifdef DISPLACE_VERTEX
    #include <displaceVertex.fxh>(p, n, vid, iid);
#endif
#ifdef DISPLACE_INSTANCE
    #include <displaceInstance.fxh>(p, n, ip, iid);
#endif
    VSOut o;
    o.wpos = mul(float4(p + ip, 1), tW).xyz;
    o.norm = mul(float4(n, 0), tW).xyz;
    o.position = mul(float4(o.wpos, 1), tVP);
    o.color = cAmb.rgb;
    o.rough = roughness;
    o.refl = reflectivity;
#ifdef VERTEX_MATERIAL
    #include <VertexMaterial.fxh>(p, n, vid, iid, o.color, o.rough, o.refl);
#endif
    return o;
}

struct Material
{
    float3 color;
    float rough;
    float refl;
};

Material PixelMaterial(VSOut input)
{
    Material m;
    m.color = input.color;
    m.rough = input.rough;
    m.refl = input.refl;
#ifdef PIXEL_MATERIAL
    #include <PixelMaterial.fxh>(input.wpos, m.color, m.rough, m.refl);
#endif
    return m;
}

float4 PS_Forward(VSOut input) : SV_Target
{
    return float4(PixelMaterial(input).color, cAmb.a);
}

struct MRTOut
{
    float4 albedo : SV_Target0;
    float4 normals : SV_Target1;
};

MRTOut PS_MRT(VSOut input)
{
    Material m = PixelMaterial(input);
    MRTOut o;
    o.albedo = float4(m.color, m.refl);
    o.normals = float4(normalize(input.norm) * (invnorm ? -1 : 1), m.rough);
    return o;
}

void PS_Shadow(VSOut input)
{
}

technique11 ApplyVertex
{
    pass P0
    {
        SetVertexShader(CompileShader(vs_5_0, VS()));
    }
}

technique11 RenderShadow
{
    pass P0
    {
        SetPixelShader(CompileShader(ps_5_0, PS_Shadow()));
    }
}

technique11 RenderForward
{
    pass P0
    {
        SetPixelShader(CompileShader(ps_5_0, PS_Forward()));
    }
}

technique11 RenderMRT
{
    pass P0
    {
        SetPixelShader(CompileShader(ps_5_0, PS_MRT()));
    }
}
