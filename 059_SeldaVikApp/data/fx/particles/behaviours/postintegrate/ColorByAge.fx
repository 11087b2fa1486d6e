// Plainest source for the entry points its [ShaderDescriptor] users load; bodies are pass-throughs.

[numthreads(128, 1, 1)]
void CS_Curve(uint3 id : SV_DispatchThreadID)
{
}

[numthreads(128, 1, 1)]
void CS_CurveArray(uint3 id : SV_DispatchThreadID)
{
}
