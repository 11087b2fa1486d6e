// Plainest source for the entry points its [ShaderDescriptor] users load; bodies are pass-throughs.

[numthreads(128, 1, 1)]
void CS_Clamp(uint3 id : SV_DispatchThreadID)
{
}

[numthreads(128, 1, 1)]
void CS_Origin(uint3 id : SV_DispatchThreadID)
{
}

[numthreads(128, 1, 1)]
void CS_Warp(uint3 id : SV_DispatchThreadID)
{
}
