// Writes the dispatch and draw arguments of a structured geometry from its vertex and index
// counters (StructuredGeometry.UpdateDispatchers/UpdateVertexDispatcher/GenerateDrawCall).

ByteAddressBuffer VertexCounterBuffer : VERTEXCOUNTERBUFFER;
ByteAddressBuffer IndexCounterBuffer : INDEXCOUNTERBUFFER;
uint InstanceCount : INSTANCECOUNT = 1;

RWByteAddressBuffer VertexDispatchBuffer : RWVERTEXDISPATCHBUFFER;
RWByteAddressBuffer IndexDispatchBuffer : RWINDEXDISPATCHBUFFER;
RWByteAddressBuffer IndexDrawBuffer : RWINDEXDRAWBUFFER;

[numthreads(1, 1, 1)]
void CSDispatch()
{
    VertexDispatchBuffer.Store3(0, uint3((VertexCounterBuffer.Load(0) + 63) / 64, 1, 1));
    IndexDispatchBuffer.Store3(0, uint3((IndexCounterBuffer.Load(0) + 63) / 64, 1, 1));
}

[numthreads(1, 1, 1)]
void CSVertexDispatch()
{
    VertexDispatchBuffer.Store3(0, uint3((VertexCounterBuffer.Load(0) + 63) / 64, 1, 1));
}

[numthreads(1, 1, 1)]
void CSDraw()
{
    IndexDrawBuffer.Store4(0, uint4(IndexCounterBuffer.Load(0) * 3, InstanceCount, 0, 0));
    IndexDrawBuffer.Store(16, 0);
}

technique11 GenerateDispatchBuffers { pass P0 { SetComputeShader(CompileShader(cs_5_0, CSDispatch())); } }
technique11 GenerateVertexDispatchCall { pass P0 { SetComputeShader(CompileShader(cs_5_0, CSVertexDispatch())); } }
technique11 GenerateDrawCall { pass P0 { SetComputeShader(CompileShader(cs_5_0, CSDraw())); } }
