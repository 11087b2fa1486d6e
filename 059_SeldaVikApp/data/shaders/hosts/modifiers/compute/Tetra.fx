// Host of the Tetra compute modifier (ShaderManager host "modifiers.compute.Tetra"): plainest form,
// moves the first vertex of each triangle along its direction by the displace amount (the tetra modifier's host).
// The library code connected to the node is spliced in at the include markers.
cbuffer cbModifier
{
    float FixedDisplaceAmount : FIXEDDISPLACEAMOUNT = 1;
};

RWStructuredBuffer<float3> PositionBuffer : RWPOSITIONBUFFER;
RWStructuredBuffer<float3> NormalsBuffer : RWNORMALSBUFFER;
StructuredBuffer<uint> IndexCounterBuffer : INDEXCOUNTERBUFFER;
StructuredBuffer<uint3> IndexBuffer : INDEXBUFFER;
AppendStructuredBuffer<uint3> AppendIndexBuffer : RWAPPENDINDEXBUFFER;

#include <subshaders.fxh>

[numthreads(64, 1, 1)]
void CS(uint3 i : SV_DispatchThreadID)
{
    uint3 tri = IndexBuffer[i.x];
    float3 p = PositionBuffer[tri.x];
    float3 n = NormalsBuffer[tri.x];
    uint iv = tri.x;
    float dispamount = FixedDisplaceAmount;
#ifdef USE_DISPLACER
    #include <dispfunction.fxh>
#endif
    float3 dir = n;
#ifdef USE_DIRECTION
    #include <direction.fxh>
#endif
#ifdef USE_OPERATOR
    #include <operator.fxh>
#endif
    PositionBuffer[tri.x] = p + dir * dispamount;
    AppendIndexBuffer.Append(tri);
}

technique11 Tetra
{
    pass P0
    {
        SetComputeShader(CompileShader(cs_5_0, CS()));
    }
}
