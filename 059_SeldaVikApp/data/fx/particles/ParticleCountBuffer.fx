// Plainest source for the entry points its [ShaderDescriptor] users load; bodies are pass-throughs.

[numthreads(128, 1, 1)]
void CS_Reset(uint3 id : SV_DispatchThreadID)
{
}

[numthreads(128, 1, 1)]
void CS_ResetCounter(uint3 id : SV_DispatchThreadID)
{
}

[numthreads(128, 1, 1)]
void CS_ResetFrame(uint3 id : SV_DispatchThreadID)
{
}

[numthreads(128, 1, 1)]
void CS_UpdateEmitCounter(uint3 id : SV_DispatchThreadID)
{
}

[numthreads(128, 1, 1)]
void CS_UpdateEmitCounterBuffer(uint3 id : SV_DispatchThreadID)
{
}
