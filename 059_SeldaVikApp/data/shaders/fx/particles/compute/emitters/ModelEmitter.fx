// Tessellated geometry emitter (TesselatedGeometryEmitter): one thread per index; the first index of
// each triangle emits between MinTessel and MaxTessel particles spread over the triangle, sized
// between MinSize and MaxSize. EmitColor also writes EMITCOLOR.

cbuffer cbEmitData
{
    uint EmitCount;
    uint MaxParticles;
    uint EmitOffset;
    uint ThisFrameCount;
    uint ThisFrameStartOffset;
};

float4x4 Transform : TRANSFORM;
float MinSize : MINSIZE;
float MaxSize : MAXSIZE;
float MinTessel : MINTESSEL;
float MaxTessel : MAXTESSEL;
float VelocityScale : VELOCITYSCALE;
float4 Color : EMITCOLOR;

ByteAddressBuffer IndexCounter : GEOMETRYINDEXCOUNTERBUFFER;
StructuredBuffer<float3> GeometryPositions : GEOMETRYPOSITIONBUFFER;
StructuredBuffer<uint> GeometryIndices : GEOMETRYINDEXBUFFER;

RWStructuredBuffer<float3> PositionBuffer : RWPOSITIONBUFFER;
RWStructuredBuffer<float3> VelocityBuffer : RWVELOCITYBUFFER;
RWStructuredBuffer<float> SizeBuffer : RWSIZEBUFFER;
RWStructuredBuffer<float4> ColorBuffer : RWCOLORBUFFER;

float Hash(uint n) { n = (n << 13) ^ n; return (float)((n * (n * n * 15731 + 789221) + 1376312589) & 0x7fffffff) / 2147483647.0; }

uint EmitTriangle(uint3 id, out float3 p0, out float3 p1, out float3 p2)
{
    p0 = p1 = p2 = 0;
    uint first = id.x * 3;
    if (first + 2 >= IndexCounter.Load(0)) { return 0; }
    p0 = mul(float4(GeometryPositions[GeometryIndices[first]], 1), Transform).xyz;
    p1 = mul(float4(GeometryPositions[GeometryIndices[first + 1]], 1), Transform).xyz;
    p2 = mul(float4(GeometryPositions[GeometryIndices[first + 2]], 1), Transform).xyz;
    return (uint)lerp(MinTessel, MaxTessel, Hash(id.x));
}

void Write(uint index, uint k, uint count, float3 p0, float3 p1, float3 p2)
{
    float u = Hash(index * 7 + k), v = Hash(index * 13 + k);
    if (u + v > 1) { u = 1 - u; v = 1 - v; }
    PositionBuffer[index] = p0 + (p1 - p0) * u + (p2 - p0) * v;
    VelocityBuffer[index] = normalize(cross(p1 - p0, p2 - p0)) * VelocityScale;
    SizeBuffer[index] = lerp(MinSize, MaxSize, Hash(index + count));
}

[numthreads(64, 1, 1)]
void CS_Emit(uint3 id : SV_DispatchThreadID)
{
    float3 p0, p1, p2;
    uint count = EmitTriangle(id, p0, p1, p2);
    for (uint k = 0; k < count; k++)
    {
        uint index = PositionBuffer.IncrementCounter() % MaxParticles;
        Write(index, k, count, p0, p1, p2);
    }
}

[numthreads(64, 1, 1)]
void CS_EmitColor(uint3 id : SV_DispatchThreadID)
{
    float3 p0, p1, p2;
    uint count = EmitTriangle(id, p0, p1, p2);
    for (uint k = 0; k < count; k++)
    {
        uint index = PositionBuffer.IncrementCounter() % MaxParticles;
        Write(index, k, count, p0, p1, p2);
        ColorBuffer[index] = Color;
    }
}

technique11 Emit { pass P0 { SetComputeShader(CompileShader(cs_5_0, CS_Emit())); } }
technique11 EmitColor { pass P0 { SetComputeShader(CompileShader(cs_5_0, CS_EmitColor())); } }
