// Tessellated skinned geometry emitter (TesselatedSkinnedGeometryEmitter): the skinned mesh is drawn
// as triangles; the geometry shader spreads between MINTESSEL and MAXTESSEL points over each
// triangle through BARYBUFFER, all at the centre of the one-pixel viewport, and the pixel shader
// appends one particle a point, sized between MINSIZE and MAXSIZE. EmitColor writes EMITCOLOR,
// EmitTexture the MODELTEXTURE colour at the point.

cbuffer cbEmitData
{
    uint EmitCount;
    uint MaxParticles;
    uint EmitOffset;
    uint ThisFrameCount;
    uint ThisFrameStartOffset;
};

float4x4 Transform : TRANSFORM;
float VelocityScale : VELOCITYSCALE;
float MinSize : MINSIZE;
float MaxSize : MAXSIZE;
float MinTessel : MINTESSEL;
float MaxTessel : MAXTESSEL;
int BaryCount : BARYCOUNT;
float4 Color : EMITCOLOR;
StructuredBuffer<float3> BaryBuffer : BARYBUFFER;
Texture2D ModelTexture : MODELTEXTURE;
SamplerState LinearSampler { Filter = MIN_MAG_MIP_LINEAR; AddressU = Wrap; AddressV = Wrap; };

StructuredBuffer<float4x4> SkinningMatrices;
StructuredBuffer<uint> SkinningIndices;
StructuredBuffer<float4x4> BindPose;

RWStructuredBuffer<float3> PositionBuffer : RWPOSITIONBUFFER;
RWStructuredBuffer<float3> VelocityBuffer : RWVELOCITYBUFFER;
RWStructuredBuffer<float> SizeBuffer : RWSIZEBUFFER;
RWStructuredBuffer<float4> ColorBuffer : RWCOLORBUFFER;

struct VSIn
{
    float4 pos : POSITION;
    float3 normal : NORMAL;
    float2 uv : TEXCOORD0;
    uint4 bones : BLENDINDICES;
    float4 weights : BLENDWEIGHT;
};

struct VSOut
{
    float4 pos : SV_Position;
    float3 world : TEXCOORD0;
    float3 normal : NORMAL;
    float2 uv : TEXCOORD1;
    float size : SIZE;
};

VSOut VS(VSIn input)
{
    float4x4 m = 0;
    for (int i = 0; i < 4; i++)
    {
        uint bone = SkinningIndices[input.bones[i]];
        m += mul(BindPose[bone], SkinningMatrices[bone]) * input.weights[i];
    }
    VSOut o;
    o.world = mul(mul(float4(input.pos.xyz, 1), m), Transform).xyz;
    o.normal = normalize(mul(mul(float4(input.normal, 0), m), Transform).xyz);
    o.uv = input.uv;
    o.size = 0;
    o.pos = float4(0, 0, 0.5, 1);
    return o;
}

[maxvertexcount(32)]
void GS(triangle VSOut input[3], uint primitive : SV_PrimitiveID, inout PointStream<VSOut> stream)
{
    float3 first = BaryBuffer[primitive % (uint)BaryCount];
    uint count = min((uint)lerp(MinTessel, MaxTessel, first.x), 32);
    for (uint k = 0; k < count; k++)
    {
        float3 b = BaryBuffer[(primitive * 32 + k) % (uint)BaryCount];
        VSOut o;
        o.world = input[0].world * b.x + input[1].world * b.y + input[2].world * b.z;
        o.normal = normalize(input[0].normal * b.x + input[1].normal * b.y + input[2].normal * b.z);
        o.uv = input[0].uv * b.x + input[1].uv * b.y + input[2].uv * b.z;
        o.size = lerp(MinSize, MaxSize, b.y);
        o.pos = float4(0, 0, 0.5, 1);
        stream.Append(o);
    }
}

void Write(VSOut input, float4 color, bool writeColor)
{
    uint index = PositionBuffer.IncrementCounter() % MaxParticles;
    PositionBuffer[index] = input.world;
    VelocityBuffer[index] = input.normal * VelocityScale;
    SizeBuffer[index] = input.size;
    if (writeColor) { ColorBuffer[index] = color; }
}

void PS_Emit(VSOut input) { Write(input, float4(1, 1, 1, 1), false); }
void PS_EmitColor(VSOut input) { Write(input, Color, true); }
void PS_EmitTexture(VSOut input) { Write(input, ModelTexture.SampleLevel(LinearSampler, input.uv, 0), true); }

technique11 Emit { pass P0 { SetVertexShader(CompileShader(vs_5_0, VS())); SetGeometryShader(CompileShader(gs_5_0, GS())); SetPixelShader(CompileShader(ps_5_0, PS_Emit())); } }
technique11 EmitColor { pass P0 { SetVertexShader(CompileShader(vs_5_0, VS())); SetGeometryShader(CompileShader(gs_5_0, GS())); SetPixelShader(CompileShader(ps_5_0, PS_EmitColor())); } }
technique11 EmitTexture { pass P0 { SetVertexShader(CompileShader(vs_5_0, VS())); SetGeometryShader(CompileShader(gs_5_0, GS())); SetPixelShader(CompileShader(ps_5_0, PS_EmitTexture())); } }
