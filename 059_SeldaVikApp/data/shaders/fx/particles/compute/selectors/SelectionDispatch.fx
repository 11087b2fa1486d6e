// Writes the thread group count of an indirect dispatch over a selection: its count divided by
// requiredThreadGroup, rounded up (ParticleSelectionDispatcher).

StructuredBuffer<uint> SelectionCountBuffer : SELECTIONCOUNTBUFFER;
RWStructuredBuffer<uint> DispatchBuffer : RWDISPATCHBUFFER;

int requiredThreadGroup;

[numthreads(1, 1, 1)]
void CS(uint3 id : SV_DispatchThreadID)
{
    DispatchBuffer[0] = (SelectionCountBuffer[0] + requiredThreadGroup - 1) / requiredThreadGroup;
    DispatchBuffer[1] = 1;
    DispatchBuffer[2] = 1;
}

technique11 SelectionDispatch { pass P0 { SetComputeShader(CompileShader(cs_5_0, CS())); } }
