// Plainest source for the entry points its [ShaderDescriptor] users load; bodies are pass-throughs.

[numthreads(1, 1, 1)]
void CS_Build(uint3 id : SV_DispatchThreadID)
{
}

[numthreads(1, 1, 1)]
void CS_Zero(uint3 id : SV_DispatchThreadID)
{
}

[numthreads(1, 1, 1)]
void CS_MaxUint(uint3 id : SV_DispatchThreadID)
{
}
