// Keeps the running vertex count of each generation pass and makes the vertex dispatch
// arguments for one pass or a range of passes (VertexPassCounter).

uint PassIndex : PASSINDEX;
uint PassStartIndex : PASSSTARTINDEX;
uint PassEndIndex : PASSENDINDEX;

ByteAddressBuffer VertexCounterBuffer : VERTEXCOUNTERBUFFER;
ByteAddressBuffer PassPrefixBuffer : PASSPREFIXBUFFER;
RWByteAddressBuffer PassPrefixBufferWrite : RWPASSPREFIXBUFFER;
RWByteAddressBuffer VertexDispatchBuffer : RWVERTEXDISPATCHBUFFER;
RWByteAddressBuffer VertexCountBuffer : RWVERTEXCOUNTBUFFER;

[numthreads(1, 1, 1)]
void CSPush()
{
    PassPrefixBufferWrite.Store((PassIndex + 1) * 4, VertexCounterBuffer.Load(0));
}

void WriteRange(uint first, uint last)
{
    uint count = PassPrefixBuffer.Load((last + 1) * 4) - PassPrefixBuffer.Load(first * 4);
    VertexCountBuffer.Store(0, count);
    VertexDispatchBuffer.Store3(0, uint3((count + 63) / 64, 1, 1));
}

[numthreads(1, 1, 1)]
void CSDispatch()
{
    WriteRange(PassStartIndex, PassStartIndex);
}

[numthreads(1, 1, 1)]
void CSDispatchRange()
{
    WriteRange(PassStartIndex, PassEndIndex);
}

technique11 PushVertexPass { pass P0 { SetComputeShader(CompileShader(cs_5_0, CSPush())); } }
technique11 GenerateDispatchCall { pass P0 { SetComputeShader(CompileShader(cs_5_0, CSDispatch())); } }
technique11 GenerateDispatchCallRange { pass P0 { SetComputeShader(CompileShader(cs_5_0, CSDispatchRange())); } }
