// Geometry pixel emitter (GeometryPixelEmitter): the geometry is rasterized through VIEWPROJECTION
// (vertices fetched by index from POSITIONBUFFER/NORMALBUFFER); each covered pixel appends one
// particle, moved along the normal and by the transform's motion over DELTATIME, jittered from
// JITTERBUFFER. EmitColor also writes EMITCOLOR.

cbuffer cbEmitData
{
    uint EmitCount;
    uint MaxParticles;
    uint EmitOffset;
    uint ThisFrameCount;
    uint ThisFrameStartOffset;
};

float4x4 WorldTransform : WORLDTRANSFORM;
float4x4 PreviousWorldTransform : PREVIOUSWORLDTRANSFORM;
float4x4 ViewProjection : VIEWPROJECTION;
float VelocityNormalFactor : VELOCITYNORMALFACTOR;
float VelocityTransformFactor : VELOCITYTRANSFORMFACTOR;
float DeltaTime : DELTATIME;
int JitterSeed : JITTERSEED;
int JitterCount : JITTERCOUNT;
float JitterFactor : JITTERFACTOR;
float4 Color : EMITCOLOR;

StructuredBuffer<float3> GeometryPositions : POSITIONBUFFER;
StructuredBuffer<float3> GeometryNormals : NORMALBUFFER;
StructuredBuffer<float3> JitterBuffer : JITTERBUFFER;

RWStructuredBuffer<float3> PositionBuffer : RWPOSITIONBUFFER;
RWStructuredBuffer<float3> VelocityBuffer : RWVELOCITYBUFFER;
RWStructuredBuffer<float4> ColorBuffer : RWCOLORBUFFER;

struct VSOut
{
    float4 pos : SV_Position;
    float3 world : TEXCOORD0;
    float3 previous : TEXCOORD1;
    float3 normal : NORMAL;
};

VSOut VS(uint vid : SV_VertexID)
{
    VSOut o;
    float4 p = float4(GeometryPositions[vid], 1);
    o.world = mul(p, WorldTransform).xyz;
    o.previous = mul(p, PreviousWorldTransform).xyz;
    o.normal = normalize(mul(float4(GeometryNormals[vid], 0), WorldTransform).xyz);
    o.pos = mul(float4(o.world, 1), ViewProjection);
    return o;
}

uint Write(VSOut input)
{
    uint index = PositionBuffer.IncrementCounter() % MaxParticles;
    uint jitter = (uint)(JitterSeed + index) % (uint)JitterCount;
    PositionBuffer[index] = input.world + JitterBuffer[jitter] * JitterFactor;
    VelocityBuffer[index] = input.normal * VelocityNormalFactor + (input.world - input.previous) / max(DeltaTime, 0.0001) * VelocityTransformFactor;
    return index;
}

void PS_Emit(VSOut input)
{
    Write(input);
}

void PS_EmitColor(VSOut input)
{
    ColorBuffer[Write(input)] = Color;
}

technique11 Emit { pass P0 { SetVertexShader(CompileShader(vs_5_0, VS())); SetPixelShader(CompileShader(ps_5_0, PS_Emit())); } }
technique11 EmitColor { pass P0 { SetVertexShader(CompileShader(vs_5_0, VS())); SetPixelShader(CompileShader(ps_5_0, PS_EmitColor())); } }
