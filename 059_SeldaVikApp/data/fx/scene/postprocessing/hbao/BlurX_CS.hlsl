// Plainest source for the entry points its [ShaderDescriptor] users load; bodies are pass-throughs.

struct VSOut
{
    float4 position : SV_Position;
};

[numthreads(1, 1, 1)]
void BlurX_CS11(uint3 threadId : SV_DispatchThreadID)
{
}

[numthreads(1, 1, 1)]
void UpsampleAndBlurX_CS11(uint3 threadId : SV_DispatchThreadID)
{
}
