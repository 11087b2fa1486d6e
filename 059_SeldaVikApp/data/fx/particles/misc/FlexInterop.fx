// Plainest source for the entry points its [ShaderDescriptor] users load (the copies between the
// particle system's buffers and the Flex solver's); the kernels are empty.

[numthreads(64, 1, 1)]
void CS_SetPositionMass_Uniform(uint3 id : SV_DispatchThreadID)
{
}

[numthreads(64, 1, 1)]
void CS_SetPositionInverseMass_Buffer(uint3 id : SV_DispatchThreadID)
{
}

[numthreads(64, 1, 1)]
void CS_ExtractPosition(uint3 id : SV_DispatchThreadID)
{
}

[numthreads(64, 1, 1)]
void CS_SetActiveIndices(uint3 id : SV_DispatchThreadID)
{
}
