// Plainest source for the entry points its [ShaderDescriptor] users load; bodies are pass-throughs.

[numthreads(1, 1, 1)]
void CS_1(uint3 id : SV_DispatchThreadID)
{
}

[numthreads(1, 1, 1)]
void CS_2(uint3 id : SV_DispatchThreadID)
{
}

[numthreads(1, 1, 1)]
void CS_3(uint3 id : SV_DispatchThreadID)
{
}

[numthreads(1, 1, 1)]
void CS_4(uint3 id : SV_DispatchThreadID)
{
}
