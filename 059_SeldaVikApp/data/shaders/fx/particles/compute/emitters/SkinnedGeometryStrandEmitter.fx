// Skinned strand emitter (SkinnedGeometryStrandEmitter): the skinned mesh is drawn as points; each
// vertex grows a strand of STRANDRESOLUTION particles STRANDDISTANCE apart along its normal, at
// EmitOffset + (VERTEXOFFSET + its index) * STRANDRESOLUTION. EmitColor writes EMITCOLOR,
// EmitTexture the MODELTEXTURE colour at the vertex.

cbuffer cbEmitData
{
    uint EmitCount;
    uint MaxParticles;
    uint EmitOffset;
    uint ThisFrameCount;
    uint ThisFrameStartOffset;
};

int StrandResolution : STRANDRESOLUTION;
float StrandDistance : STRANDDISTANCE;
float VelocityScale : VELOCITYSCALE;
int VertexOffset : VERTEXOFFSET;
float4 Color : EMITCOLOR;
Texture2D ModelTexture : MODELTEXTURE;
SamplerState LinearSampler { Filter = MIN_MAG_MIP_LINEAR; AddressU = Wrap; AddressV = Wrap; };

StructuredBuffer<float4x4> SkinningMatrices;
StructuredBuffer<uint> SkinningIndices;
StructuredBuffer<float4x4> BindPose;

struct VSIn
{
    float4 pos : POSITION;
    float3 normal : NORMAL;
    float2 uv : TEXCOORD0;
    uint4 bones : BLENDINDICES;
    float4 weights : BLENDWEIGHT;
};

float4x4 Skin(VSIn input)
{
    float4x4 m = 0;
    for (int i = 0; i < 4; i++)
    {
        uint bone = SkinningIndices[input.bones[i]];
        m += mul(BindPose[bone], SkinningMatrices[bone]) * input.weights[i];
    }
    return m;
}

RWStructuredBuffer<float3> PositionBuffer : RWPOSITIONBUFFER;
RWStructuredBuffer<float3> VelocityBuffer : RWVELOCITYBUFFER;
RWStructuredBuffer<float4> ColorBuffer : RWCOLORBUFFER;


struct VSOut
{
    float4 pos : SV_Position;
    float3 world : TEXCOORD0;
    float3 normal : NORMAL;
    float2 uv : TEXCOORD1;
    uint vid : VERTEXID;
};

// Every point goes to the centre of the one-pixel viewport, so the pixel shader runs once a vertex.
VSOut VS(VSIn input, uint vid : SV_VertexID)
{
    VSOut o;
    float4x4 m = Skin(input);
    o.world = mul(float4(input.pos.xyz, 1), m).xyz;
    o.normal = normalize(mul(float4(input.normal, 0), m).xyz);
    o.uv = input.uv;
    o.vid = (uint)VertexOffset + vid;
    o.pos = float4(0, 0, 0.5, 1);
    return o;
}

void Write(VSOut input, float4 color, bool writeColor)
{
    for (int k = 0; k < StrandResolution; k++)
    {
        uint index = (EmitOffset + input.vid * (uint)StrandResolution + (uint)k) % MaxParticles;
        PositionBuffer[index] = input.world + input.normal * StrandDistance * k;
        VelocityBuffer[index] = input.normal * VelocityScale;
        if (writeColor) { ColorBuffer[index] = color; }
    }
}

void PS_Emit(VSOut input) { Write(input, float4(1, 1, 1, 1), false); }
void PS_EmitColor(VSOut input) { Write(input, Color, true); }
void PS_EmitTexture(VSOut input) { Write(input, ModelTexture.SampleLevel(LinearSampler, input.uv, 0), true); }

technique11 Emit { pass P0 { SetVertexShader(CompileShader(vs_5_0, VS())); SetPixelShader(CompileShader(ps_5_0, PS_Emit())); } }
technique11 EmitColor { pass P0 { SetVertexShader(CompileShader(vs_5_0, VS())); SetPixelShader(CompileShader(ps_5_0, PS_EmitColor())); } }
technique11 EmitTexture { pass P0 { SetVertexShader(CompileShader(vs_5_0, VS())); SetPixelShader(CompileShader(ps_5_0, PS_EmitTexture())); } }
