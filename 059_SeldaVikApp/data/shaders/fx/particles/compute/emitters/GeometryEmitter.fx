// GeometryEmitter (SeldaVik.DX11.Nodes.GeometryEmitter): writes EMITTERCOUNT particles at random
// vertices of random triangles of the connected compute geometry; EmitColor also writes EMITCOLOR.

cbuffer cbEmitData
{
    uint EmitCount;
    uint MaxParticles;
    uint EmitOffset;
    uint ThisFrameCount;
    uint ThisFrameStartOffset;
};

int Count : EMITTERCOUNT;
float4 Color : EMITCOLOR;
float VelocityScale : VELOCITYSCALE;
StructuredBuffer<int> RandomBuffer : RANDOMBUFFER;
int RandomCount : RANDOMCOUNT;
int RandomOffset : RANDOMOFFSET;
ByteAddressBuffer IndexCounter : GEOMETRYINDEXCOUNTERBUFFER;
StructuredBuffer<float3> GeometryPosition : GEOMETRYPOSITIONBUFFER;
StructuredBuffer<uint> GeometryIndex : GEOMETRYINDEXBUFFER;

RWStructuredBuffer<float3> PositionBuffer : RWPOSITIONBUFFER;
RWStructuredBuffer<float3> VelocityBuffer : RWVELOCITYBUFFER;
RWStructuredBuffer<float4> ColorBuffer : RWCOLORBUFFER;

float3 Sample(uint i)
{
    uint indexCount = max(IndexCounter.Load(0), 1);
    uint r = (uint)RandomBuffer[(i + RandomOffset) % max(RandomCount, 1)];
    return GeometryPosition[GeometryIndex[r % indexCount]];
}

[numthreads(32, 1, 1)]
void CS_Emit(uint3 id : SV_DispatchThreadID)
{
    if (id.x >= (uint)Count) { return; }
    uint index = (EmitOffset + id.x) % MaxParticles;
    PositionBuffer[index] = Sample(id.x);
    VelocityBuffer[index] = 0;
}

[numthreads(32, 1, 1)]
void CS_EmitColor(uint3 id : SV_DispatchThreadID)
{
    if (id.x >= (uint)Count) { return; }
    uint index = (EmitOffset + id.x) % MaxParticles;
    PositionBuffer[index] = Sample(id.x);
    VelocityBuffer[index] = 0;
    ColorBuffer[index] = Color;
}

technique11 Emit { pass P0 { SetComputeShader(CompileShader(cs_5_0, CS_Emit())); } }
technique11 EmitColor { pass P0 { SetComputeShader(CompileShader(cs_5_0, CS_EmitColor())); } }
