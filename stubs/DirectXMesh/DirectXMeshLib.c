/* Stand-in for DirectXMeshLib_x64, the program's native wrapper over DirectXMesh (per-vertex
 * normals and tangent frames of an indexed triangle list). The native library can't be had here,
 * so this computes the same things in plain C: 32-bit indices, 3 per face, an index of -1 or past
 * the vertices skips the face. Built with gcc by stubs/SharpDX.Direct3D11's project. Called entry
 * points only. */
#include <math.h>
#include <stdint.h>
#include <string.h>

#define E_INVALIDARG ((int32_t)0x80070057)

typedef struct { float x, y, z; } float3;
typedef struct { float x, y; } float2;

static float3 sub(float3 a, float3 b) { float3 r = { a.x - b.x, a.y - b.y, a.z - b.z }; return r; }
static float3 add(float3 a, float3 b) { float3 r = { a.x + b.x, a.y + b.y, a.z + b.z }; return r; }
static float3 scale(float3 a, float s) { float3 r = { a.x * s, a.y * s, a.z * s }; return r; }
static float dot(float3 a, float3 b) { return a.x * b.x + a.y * b.y + a.z * b.z; }
static float3 cross(float3 a, float3 b) { float3 r = { a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x }; return r; }
static float len(float3 a) { return sqrtf(dot(a, a)); }
static float3 normalize(float3 a) { float l = len(a); return l > 1e-12f ? scale(a, 1.0f / l) : a; }

static int face(const uint32_t* indices, int f, int nVerts, uint32_t* i)
{
    for (int k = 0; k < 3; k++)
    {
        i[k] = indices[f * 3 + k];
        if (i[k] == 0xFFFFFFFFu || i[k] >= (uint32_t)nVerts) return 0;
    }
    return 1;
}

static float angle(float3 a, float3 b)
{
    float c = dot(normalize(a), normalize(b));
    return acosf(c < -1.0f ? -1.0f : (c > 1.0f ? 1.0f : c));
}

/* flags: 0 weights each face by its corner angle, 1 by its area, 2 not at all; 4 means clockwise
 * faces. There is no vertex count: the vertices are those the indices reach. */
int32_t ComputeNormals(const uint32_t* indices, int32_t nFaces, const float3* positions, int32_t flags, float3* normals)
{
    if (!indices || !positions || !normals || nFaces < 0) return E_INVALIDARG;
    int nVerts = 0;
    for (int k = 0; k < nFaces * 3; k++)
        if (indices[k] != 0xFFFFFFFFu && (int)indices[k] + 1 > nVerts) nVerts = (int)indices[k] + 1;
    memset(normals, 0, sizeof(float3) * (size_t)nVerts);

    for (int f = 0; f < nFaces; f++)
    {
        uint32_t i[3];
        if (!face(indices, f, nVerts, i)) continue;
        float3 p0 = positions[i[0]], p1 = positions[i[1]], p2 = positions[i[2]];
        float3 c = cross(sub(p1, p0), sub(p2, p0));
        float3 n = normalize(c);
        float w[3] = { 1.0f, 1.0f, 1.0f };
        if (flags & 0x1)
            w[0] = w[1] = w[2] = 0.5f * len(c);
        else if (!(flags & 0x2))
        {
            w[0] = angle(sub(p1, p0), sub(p2, p0));
            w[1] = angle(sub(p2, p1), sub(p0, p1));
            w[2] = angle(sub(p0, p2), sub(p1, p2));
        }
        for (int k = 0; k < 3; k++) normals[i[k]] = add(normals[i[k]], scale(n, w[k]));
    }

    for (int v = 0; v < nVerts; v++)
    {
        normals[v] = normalize(normals[v]);
        if (flags & 0x4) normals[v] = scale(normals[v], -1.0f);
    }
    return 0;
}

/* Tangents along +u and bitangents along +v of the texture coordinates, summed over the faces of
 * each vertex and made orthonormal to its normal (Gram-Schmidt). */
int32_t ComputeTangentFrame(const uint32_t* indices, int32_t nFaces, const float3* positions, const float3* normals,
                            const float2* texcoords, int32_t nVerts, float3* tangents, float3* bitangents)
{
    if (!indices || !positions || !normals || !texcoords || !tangents || !bitangents || nFaces < 0 || nVerts < 0)
        return E_INVALIDARG;
    memset(tangents, 0, sizeof(float3) * (size_t)nVerts);
    memset(bitangents, 0, sizeof(float3) * (size_t)nVerts);

    for (int f = 0; f < nFaces; f++)
    {
        uint32_t i[3];
        if (!face(indices, f, nVerts, i)) continue;
        float3 e1 = sub(positions[i[1]], positions[i[0]]), e2 = sub(positions[i[2]], positions[i[0]]);
        float du1 = texcoords[i[1]].x - texcoords[i[0]].x, dv1 = texcoords[i[1]].y - texcoords[i[0]].y;
        float du2 = texcoords[i[2]].x - texcoords[i[0]].x, dv2 = texcoords[i[2]].y - texcoords[i[0]].y;
        float d = du1 * dv2 - du2 * dv1;
        if (fabsf(d) < 1e-12f) continue;
        float r = 1.0f / d;
        float3 t = scale(sub(scale(e1, dv2), scale(e2, dv1)), r);
        float3 b = scale(sub(scale(e2, du1), scale(e1, du2)), r);
        for (int k = 0; k < 3; k++)
        {
            tangents[i[k]] = add(tangents[i[k]], t);
            bitangents[i[k]] = add(bitangents[i[k]], b);
        }
    }

    for (int v = 0; v < nVerts; v++)
    {
        float3 n = normals[v];
        float3 t = sub(tangents[v], scale(n, dot(n, tangents[v])));
        if (len(t) < 1e-12f)
        {
            /* No usable texture direction: any direction across the normal. */
            float3 axis = fabsf(n.x) < 0.9f ? (float3){ 1, 0, 0 } : (float3){ 0, 1, 0 };
            t = cross(n, axis);
        }
        t = normalize(t);
        float3 b = sub(sub(bitangents[v], scale(n, dot(n, bitangents[v]))), scale(t, dot(t, bitangents[v])));
        if (len(b) < 1e-12f) b = cross(n, t);
        tangents[v] = t;
        bitangents[v] = normalize(b);
    }
    return 0;
}
