// Plainest source for the entry points its [ShaderDescriptor] users load; bodies are pass-throughs.

[numthreads(128, 1, 1)]
void CS(uint3 id : SV_DispatchThreadID)
{
}
