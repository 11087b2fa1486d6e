// Bitonic sort of key/value pairs (SeldaVik.DX11.Nodes.ZSort): BitonicSort/BitonicSortReverse sort
// each block of RWBUFFER by key, ascending or descending; TransposeMatrix transposes INPUTBUFFER,
// a WIDTH x HEIGHT matrix, into RWBUFFER.

#define BITONIC_BLOCK_SIZE 512
#define TRANSPOSE_BLOCK_SIZE 16

uint Level : LEVEL;
uint LevelMask : LEVELMASK;
uint Width : WIDTH;
uint Height : HEIGHT;

StructuredBuffer<uint2> Input : INPUTBUFFER;
RWStructuredBuffer<uint2> Data : RWBUFFER;

groupshared uint2 shared_data[BITONIC_BLOCK_SIZE];

void Sort(uint3 DTid, uint GI, bool reverse)
{
    shared_data[GI] = Data[DTid.x];
    GroupMemoryBarrierWithGroupSync();
    for (uint j = Level >> 1; j > 0; j >>= 1)
    {
        uint2 a = shared_data[GI & ~j];
        uint2 b = shared_data[GI | j];
        bool less = reverse ? (a.x > b.x) : (a.x <= b.x);
        uint2 result = (less == (bool)(LevelMask & DTid.x)) ? shared_data[GI ^ j] : shared_data[GI];
        GroupMemoryBarrierWithGroupSync();
        shared_data[GI] = result;
        GroupMemoryBarrierWithGroupSync();
    }
    Data[DTid.x] = shared_data[GI];
}

[numthreads(BITONIC_BLOCK_SIZE, 1, 1)]
void CS_Sort(uint3 DTid : SV_DispatchThreadID, uint GI : SV_GroupIndex)
{
    Sort(DTid, GI, false);
}

[numthreads(BITONIC_BLOCK_SIZE, 1, 1)]
void CS_SortReverse(uint3 DTid : SV_DispatchThreadID, uint GI : SV_GroupIndex)
{
    Sort(DTid, GI, true);
}

[numthreads(TRANSPOSE_BLOCK_SIZE, TRANSPOSE_BLOCK_SIZE, 1)]
void CS_Transpose(uint3 DTid : SV_DispatchThreadID)
{
    Data[DTid.x * Height + DTid.y] = Input[DTid.y * Width + DTid.x];
}

technique11 BitonicSort { pass P0 { SetComputeShader(CompileShader(cs_5_0, CS_Sort())); } }
technique11 BitonicSortReverse { pass P0 { SetComputeShader(CompileShader(cs_5_0, CS_SortReverse())); } }
technique11 TransposeMatrix { pass P0 { SetComputeShader(CompileShader(cs_5_0, CS_Transpose())); } }
