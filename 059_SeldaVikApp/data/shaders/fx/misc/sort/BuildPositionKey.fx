// Key/value pairs for ZSort: the view depth of each particle (through tV) as the key, its index as
// the value.

float4x4 tV;
uint StartOffset;
uint ElementCount;

StructuredBuffer<float3> PositionBuffer : POSITIONBUFFER;
RWStructuredBuffer<uint2> KeyBuffer : RWKEYBUFFER;

[numthreads(64, 1, 1)]
void CS(uint3 id : SV_DispatchThreadID)
{
    if (id.x >= ElementCount) { return; }
    float z = mul(float4(PositionBuffer[id.x + StartOffset], 1), tV).z;
    KeyBuffer[id.x] = uint2(asuint(z), id.x);
}

technique11 BuildPositionKey { pass P0 { SetComputeShader(CompileShader(cs_5_0, CS())); } }
