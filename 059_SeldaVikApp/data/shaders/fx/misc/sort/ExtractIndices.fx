// ZSort: copies the value (particle index) of each sorted key/value pair into the index buffer.

uint ElementCount;

StructuredBuffer<uint2> KeyBuffer : KEYBUFFER;
RWStructuredBuffer<uint> IndexBuffer : RWINDEXBUFFER;

[numthreads(64, 1, 1)]
void CS(uint3 id : SV_DispatchThreadID)
{
    if (id.x >= ElementCount) { return; }
    IndexBuffer[id.x] = KeyBuffer[id.x].y;
}

technique11 ExtractIndices { pass P0 { SetComputeShader(CompileShader(cs_5_0, CS())); } }
