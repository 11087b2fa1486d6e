// Plainest source for the entry points its [ShaderDescriptor] users load; bodies are pass-throughs.

[numthreads(1, 1, 1)]
void CS_GenerateCountBuffer(uint3 id : SV_DispatchThreadID)
{
}

[numthreads(1, 1, 1)]
void CS_Copy_Vertices(uint3 id : SV_DispatchThreadID)
{
}

[numthreads(1, 1, 1)]
void CS_Copy_Indices(uint3 id : SV_DispatchThreadID)
{
}
