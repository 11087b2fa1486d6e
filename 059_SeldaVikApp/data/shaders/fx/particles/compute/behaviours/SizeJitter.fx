// SizeJitter (EvveTo.Particles.SizeJitter): sets each particle's size to MINSIZE plus a random share
// of SIZERANGE taken from RANDOMBUFFER.

cbuffer cbEmitData
{
    uint EmitCount;
    uint MaxParticles;
    uint EmitOffset;
    uint ThisFrameCount;
    uint ThisFrameStartOffset;
};

float MinSize : MINSIZE;
float SizeRange : SIZERANGE;
uint RandomBufferCount : RANDOMBUFFERCOUNT;
uint Offset : OFFSET;
StructuredBuffer<float> RandomBuffer : RANDOMBUFFER;

RWStructuredBuffer<float> SizeBuffer : RWSIZEBUFFER;

[numthreads(64, 1, 1)]
void CS(uint3 id : SV_DispatchThreadID)
{
    SizeBuffer[id.x] = MinSize + RandomBuffer[(id.x + Offset) % max(RandomBufferCount, 1)] * SizeRange;
}

technique11 SizeJitter { pass P0 { SetComputeShader(CompileShader(cs_5_0, CS())); } }
