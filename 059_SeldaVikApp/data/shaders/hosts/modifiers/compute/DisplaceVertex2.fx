// Host of the Displace compute modifier (ShaderManager host "modifiers.compute.DisplaceVertex2",
// flt.dx11.sg.csmod.displacelib): plainest form, moves each vertex along its direction by the
// displace amount. VERTEX_FETCH_MODE (the vertex fetcher's macro) picks how the vertex is found:
// 0 every vertex, 1 a range of passes, 2 the vertex ids a predicate selected. The library code
// connected to the node is spliced in at the include markers.
cbuffer cbModifier
{
    float FixedDisplaceAmount : FIXEDDISPLACEAMOUNT = 1;
    float3 ExtrudeStrength : EXTRUDESTRENGTH = 1;
};

RWStructuredBuffer<float3> PositionBuffer : RWPOSITIONBUFFER;
RWStructuredBuffer<float3> NormalsBuffer : RWNORMALSBUFFER;

#if VERTEX_FETCH_MODE == 1
uint OffsetPassIndex : OFFSETPASSINDEX;
StructuredBuffer<uint> PassPrefixBuffer : PASSPREFIXBUFFER;
StructuredBuffer<uint> VertexCountBuffer : VERTEXCOUNTBUFFER;
#elif VERTEX_FETCH_MODE == 2
StructuredBuffer<uint> FilteredVertexCounterBuffer : FILTEREDVERTEXCOUNTERBUFFER;
StructuredBuffer<uint> VertexIdBuffer : VERTEXIDBUFFER;
#else
StructuredBuffer<uint> VertexCounterBuffer : VERTEXCOUNTERBUFFER;
#endif

#include <subshaders.fxh>

[numthreads(64, 1, 1)]
void CS(uint3 i : SV_DispatchThreadID)
{
#if VERTEX_FETCH_MODE == 1
    uint iv = PassPrefixBuffer[OffsetPassIndex] + i.x;
#elif VERTEX_FETCH_MODE == 2
    uint iv = VertexIdBuffer[i.x];
#else
    uint iv = i.x;
#endif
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
    PositionBuffer[iv] = p + dir * dispamount * ExtrudeStrength;
}

technique11 DisplaceVertex
{
    pass P0
    {
        SetComputeShader(CompileShader(cs_5_0, CS()));
    }
}
