// Copies the appended triangles of a structured geometry into its raw index buffer
// (StructuredGeometry.CopyIndices).

StructuredBuffer<uint3> IndexBuffer : INDEXBUFFER;
ByteAddressBuffer IndexCountBuffer : INDEXCOUNTBUFFER;
RWByteAddressBuffer RawIndexBuffer : RWINDEXBUFFER;

[numthreads(64, 1, 1)]
void CS(uint3 i : SV_DispatchThreadID)
{
    if (i.x >= IndexCountBuffer.Load(0)) { return; }
    uint3 tri = IndexBuffer[i.x];
    RawIndexBuffer.Store3(i.x * 12, tri);
}

technique11 BuildIndexBuffer { pass P0 { SetComputeShader(CompileShader(cs_5_0, CS())); } }
