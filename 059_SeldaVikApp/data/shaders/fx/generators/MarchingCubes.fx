// Marching cubes generator (SeldaVik.Core.DX11.Rendering.MarchingCubesGenerator, the
// flt.dx11.sg.csg.marchingcubes node): surface vertices where the density volume crosses
// DENSITYTARGET along the x, y and z edge leaving each texel (one thread a texel, 4x4x4 a group),
// their index kept per texel and edge in the lookup buffer; normals from the density gradient
// (one thread a vertex); triangles appended from the lookup. Plainest form: a triangle at each
// texel whose three edges all cross (no case table), in the unit cube around the origin.

Texture3D<float> DensityTexture : DENSITYTEXTURE;
float DensityTarget : DENSITYTARGET;
int VolumeWidth : VOLUMEWIDTH;
int VolumeHeight : VOLUMEHEIGHT;
float3 InvVolumeSize : INVVOLUMESIZE;

RWStructuredBuffer<float3> RWVertexPositionBuffer : RWVERTEXPOSITIONBUFFER;
RWStructuredBuffer<uint> RWVertexLookupBuffer : RWVERTEXLOOKUPBUFFER;
StructuredBuffer<float3> VertexPositionBuffer : VERTEXPOSITIONBUFFER;
ByteAddressBuffer VertexCountBuffer : VERTEXCOUNTBUFFER;
RWStructuredBuffer<float3> RWVertexNormalBuffer : RWVERTEXNORMALBUFFER;
StructuredBuffer<uint> VertexLookupBuffer : VERTEXLOOKUPBUFFER;
AppendStructuredBuffer<uint3> AppendIndexBuffer : APPENDINDEXBUFFER;

static const int3 Edges[3] = { int3(1, 0, 0), int3(0, 1, 0), int3(0, 0, 1) };

float Density(int3 texel)
{
    return DensityTexture.Load(int4(texel, 0));
}

uint LookupIndex(uint3 id, uint edge)
{
    return (id.x + (id.y + id.z * VolumeHeight) * VolumeWidth) * 3 + edge;
}

[numthreads(4, 4, 4)]
void CS_Vertices(uint3 id : SV_DispatchThreadID)
{
    uint3 size;
    DensityTexture.GetDimensions(size.x, size.y, size.z);
    float d0 = Density(id);
    for (uint e = 0; e < 3; e++)
    {
        float d1 = Density(id + Edges[e]);
        uint index = 0xFFFFFFFF;
        if (all(id + Edges[e] < size) && (d0 < DensityTarget) != (d1 < DensityTarget))
        {
            float t = (DensityTarget - d0) / (d1 - d0);
            index = RWVertexPositionBuffer.IncrementCounter();
            RWVertexPositionBuffer[index] = (id + Edges[e] * t) * InvVolumeSize - 0.5;
        }
        RWVertexLookupBuffer[LookupIndex(id, e)] = index;
    }
}

[numthreads(64, 1, 1)]
void CS_Normals(uint3 i : SV_DispatchThreadID)
{
    if (i.x >= VertexCountBuffer.Load(0)) { return; }
    int3 c = (int3)((VertexPositionBuffer[i.x] + 0.5) / InvVolumeSize);
    float3 gradient = float3(Density(c + Edges[0]) - Density(c - Edges[0]),
        Density(c + Edges[1]) - Density(c - Edges[1]),
        Density(c + Edges[2]) - Density(c - Edges[2]));
    RWVertexNormalBuffer[i.x] = length(gradient) > 0 ? -normalize(gradient) : float3(0, 1, 0);
}

[numthreads(4, 4, 4)]
void CS_Indices(uint3 id : SV_DispatchThreadID)
{
    uint3 tri = uint3(VertexLookupBuffer[LookupIndex(id, 0)], VertexLookupBuffer[LookupIndex(id, 1)], VertexLookupBuffer[LookupIndex(id, 2)]);
    if (all(tri != 0xFFFFFFFF))
    {
        AppendIndexBuffer.Append(tri);
    }
}

technique11 GenerateVertices { pass P0 { SetComputeShader(CompileShader(cs_5_0, CS_Vertices())); } }
technique11 GenerateNormals { pass P0 { SetComputeShader(CompileShader(cs_5_0, CS_Normals())); } }
technique11 GenerateIndices { pass P0 { SetComputeShader(CompileShader(cs_5_0, CS_Indices())); } }
