// Z-slice geometry emitter (ZSliceGeometryEmitter): one thread per index; the first index of each
// triangle emits between MinTessel and MaxTessel points (BARYBUFFER), each repeated over ZSLICES
// slices pushed along the triangle's normal by ZBUFFER times ZSCALE. EmitColor also writes EMITCOLOR.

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
float ZScale : ZSCALE;
int ZSlices : ZSLICES;
int InstanceSeed : INSTANCESEED;
int ZCount : ZCOUNT;
int BaryCount : BARYCOUNT;
float4 Color : EMITCOLOR;

StructuredBuffer<float> ZBuffer : ZBUFFER;
StructuredBuffer<float3> BaryBuffer : BARYBUFFER;
ByteAddressBuffer IndexCounter : GEOMETRYINDEXCOUNTERBUFFER;
StructuredBuffer<float3> GeometryPositions : GEOMETRYPOSITIONBUFFER;
StructuredBuffer<uint> GeometryIndices : GEOMETRYINDEXBUFFER;

RWStructuredBuffer<float3> PositionBuffer : RWPOSITIONBUFFER;
RWStructuredBuffer<float3> VelocityBuffer : RWVELOCITYBUFFER;
RWStructuredBuffer<float> SizeBuffer : RWSIZEBUFFER;
RWStructuredBuffer<float4> ColorBuffer : RWCOLORBUFFER;

void Emit(uint3 id, bool color)
{
    uint first = id.x * 3;
    if (first + 2 >= IndexCounter.Load(0)) { return; }
    float3 p0 = mul(float4(GeometryPositions[GeometryIndices[first]], 1), Transform).xyz;
    float3 p1 = mul(float4(GeometryPositions[GeometryIndices[first + 1]], 1), Transform).xyz;
    float3 p2 = mul(float4(GeometryPositions[GeometryIndices[first + 2]], 1), Transform).xyz;
    float3 n = normalize(cross(p1 - p0, p2 - p0));
    uint seed = id.x + (uint)InstanceSeed;
    uint count = (uint)lerp(MinTessel, MaxTessel, ZBuffer[seed % (uint)ZCount]);
    for (uint k = 0; k < count; k++)
    {
        float3 b = BaryBuffer[(seed * 7 + k) % (uint)BaryCount];
        float3 p = p0 * b.x + p1 * b.y + p2 * b.z;
        for (int z = 0; z < ZSlices; z++)
        {
            uint index = PositionBuffer.IncrementCounter() % MaxParticles;
            PositionBuffer[index] = p + n * ZBuffer[(seed + k + (uint)z) % (uint)ZCount] * ZScale;
            VelocityBuffer[index] = n * VelocityScale;
            SizeBuffer[index] = lerp(MinSize, MaxSize, b.x);
            if (color) { ColorBuffer[index] = Color; }
        }
    }
}

[numthreads(64, 1, 1)]
void CS_Emit(uint3 id : SV_DispatchThreadID) { Emit(id, false); }

[numthreads(64, 1, 1)]
void CS_EmitColor(uint3 id : SV_DispatchThreadID) { Emit(id, true); }

technique11 Emit { pass P0 { SetComputeShader(CompileShader(cs_5_0, CS_Emit())); } }
technique11 EmitColor { pass P0 { SetComputeShader(CompileShader(cs_5_0, CS_EmitColor())); } }
