// Plainest source for the entry points its [ShaderDescriptor] users load; bodies are pass-throughs.

[numthreads(1, 1, 1)]
void Radix008A_CS(uint3 id : SV_DispatchThreadID)
{
}

[numthreads(1, 1, 1)]
void Radix008A_CS2(uint3 id : SV_DispatchThreadID)
{
}
