// Plainest source for the entry points its [ShaderDescriptor] users load; bodies are pass-throughs.

[numthreads(1, 1, 1)]
void CS_Add(uint3 id : SV_DispatchThreadID)
{
}

[numthreads(1, 1, 1)]
void CS_Subtract(uint3 id : SV_DispatchThreadID)
{
}

[numthreads(1, 1, 1)]
void CS_Multiply(uint3 id : SV_DispatchThreadID)
{
}
