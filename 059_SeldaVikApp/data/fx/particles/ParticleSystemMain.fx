// Plainest source for the entry points its [ShaderDescriptor] users load; bodies are pass-throughs.

[numthreads(128, 1, 1)]
void CS_ApplyForces(uint3 id : SV_DispatchThreadID)
{
}

[numthreads(128, 1, 1)]
void CS_ClearForces(uint3 id : SV_DispatchThreadID)
{
}

[numthreads(128, 1, 1)]
void CS_Integrate(uint3 id : SV_DispatchThreadID)
{
}

[numthreads(128, 1, 1)]
void CS_Integrate_Collider(uint3 id : SV_DispatchThreadID)
{
}

[numthreads(128, 1, 1)]
void CS_ResetCollisionBuffer(uint3 id : SV_DispatchThreadID)
{
}
