// Host of the VertexWeight compute modifier (ShaderManager host "modifiers.compute.ComputeVertexWeight",
// one thread a vertex, compiled once a displacer is connected): plainest form, moves each vertex
// along its direction (the normal, or the connected direction) by its weight (the connected
// displacer's amount, through the connected operator).
// The library code connected to the node is spliced in at the include markers.
cbuffer cbModifier
{
    float FixedDisplaceAmount : FIXEDDISPLACEAMOUNT = 1;
};

ByteAddressBuffer VertexCounterBuffer : VERTEXCOUNTERBUFFER;
RWStructuredBuffer<float3> PositionBuffer : RWPOSITIONBUFFER;
RWStructuredBuffer<float3> NormalsBuffer : RWNORMALSBUFFER;

#include <subshaders.fxh>

[numthreads(64, 1, 1)]
void CS(uint3 i : SV_DispatchThreadID)
{
    if (i.x >= VertexCounterBuffer.Load(0)) { return; }
    uint iv = i.x;
    float3 p = PositionBuffer[iv];
    float3 n = NormalsBuffer[iv];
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
    PositionBuffer[iv] = p + dir * dispamount;
}

technique11 ComputeVertexWeight
{
    pass P0
    {
        SetComputeShader(CompileShader(cs_5_0, CS()));
    }
}
