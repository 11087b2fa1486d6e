// Plainest source for the entry points its [ShaderDescriptor] users load; bodies are pass-throughs.

[numthreads(1, 1, 1)]
void CS_Advect_Velocity(uint3 id : SV_DispatchThreadID)
{
}

[numthreads(1, 1, 1)]
void CS_Advect_Temperature(uint3 id : SV_DispatchThreadID)
{
}

[numthreads(1, 1, 1)]
void CS_Advect_Density(uint3 id : SV_DispatchThreadID)
{
}

[numthreads(1, 1, 1)]
void CS_Buoyancy(uint3 id : SV_DispatchThreadID)
{
}

[numthreads(1, 1, 1)]
void CS_SubtractGradient(uint3 id : SV_DispatchThreadID)
{
}

[numthreads(1, 1, 1)]
void CS_Jacobi(uint3 id : SV_DispatchThreadID)
{
}

[numthreads(1, 1, 1)]
void CS_Divergence(uint3 id : SV_DispatchThreadID)
{
}

[numthreads(1, 1, 1)]
void CS_Emit(uint3 id : SV_DispatchThreadID)
{
}
