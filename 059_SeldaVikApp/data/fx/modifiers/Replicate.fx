// Plainest source for the entry points its [ShaderDescriptor] users load; bodies are pass-throughs.

[numthreads(1, 1, 1)]
void CS_Vertices(uint3 id : SV_DispatchThreadID)
{
}

[numthreads(1, 1, 1)]
void CS_Indices(uint3 id : SV_DispatchThreadID)
{
}
