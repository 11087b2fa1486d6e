// Plainest source for the entry points its [ShaderDescriptor] users load; bodies are pass-throughs.

[numthreads(1, 1, 1)]
void CS_ClearCounter(uint3 id : SV_DispatchThreadID)
{
}

[numthreads(1, 1, 1)]
void CS_GenerateVertices(uint3 id : SV_DispatchThreadID)
{
}

[numthreads(1, 1, 1)]
void CS_GenerateIndices(uint3 id : SV_DispatchThreadID)
{
}

[numthreads(1, 1, 1)]
void CS_GenerateNormals(uint3 id : SV_DispatchThreadID)
{
}

[numthreads(1, 1, 1)]
void CS_BuildDispatch(uint3 id : SV_DispatchThreadID)
{
}
