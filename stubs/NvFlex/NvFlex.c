/* Stand-in for the NVIDIA Flex native library (NvFlexReleaseD3D_x64), which is not served here:
 * the NvFlex* entry points that SeldaVik.Graphics.Direct3D11.Flex (part 019) calls, built with gcc
 * as libNvFlexReleaseD3D_x64.so beside the program. It keeps the buffers it is given and runs no
 * simulation: a solver holds what was set (particles, velocities, phases, normals, active indices,
 * springs, triangles, rigids, inflatables, parameters) and gives it back on the matching get;
 * NvFlexUpdateSolver moves nothing. Host buffers are plain memory. A registered Direct3D 11 buffer
 * is read and written through the device stand-in's callbacks (SharpDX.Direct3D11.NvFlexStandIn,
 * registered by the first device), so what a get writes lands in that buffer's bytes. */
#include <stdint.h>
#include <stdlib.h>
#include <string.h>

typedef void (*d3d_copy_fn)(void* buffer, int32_t offset, void* data, int32_t bytes);
static d3d_copy_fn d3d_read;
static d3d_copy_fn d3d_write;

void NvFlexStandInRegister(void* read, void* write)
{
    d3d_read = (d3d_copy_fn)read;
    d3d_write = (d3d_copy_fn)write;
}

typedef struct { int32_t srcOffset, dstOffset, elementCount; } CopyDesc;

typedef struct
{
    int32_t numIterations;
    float gravity[3];
    float radius, solidRestDistance, fluidRestDistance, dynamicFriction, staticFriction,
          particleFriction, restitution, adhesion, sleepThreshold, maxSpeed, maxAcceleration,
          shockPropagation, dissipation, damping;
    float wind[3];
    float drag, lift, cohesion, surfaceTension, viscosity, vorticityConfinement, anisotropyScale,
          anisotropyMin, anisotropyMax, smoothing, solidPressure, freeSurfaceDrag, buoyancy,
          diffuseThreshold, diffuseBuoyancy, diffuseDrag;
    int32_t diffuseBallistic;
    float diffuseLifetime, collisionDistance, particleCollisionMargin, shapeCollisionMargin;
    float planes[8][4];
    int32_t numPlanes;
    int32_t relaxationMode;
    float relaxationFactor;
} Params;

typedef struct
{
    int32_t featureMode, maxParticles, maxDiffuseParticles, maxNeighborsPerParticle, maxContactsPerParticle;
} SolverDesc;

typedef struct
{
    char* data;
    int32_t count, stride;
    void* d3d; /* the registered Direct3D 11 buffer, or null for host memory */
} Buffer;

/* A copy of what a buffer held when it was handed in. */
typedef struct { char* data; int32_t bytes; } Kept;

typedef struct { int32_t nextId; } Library;

typedef struct
{
    SolverDesc desc;
    Params params;
    char *particles, *restParticles, *velocities, *phases, *normals, *active;
    int32_t activeCount, springCount, triangleCount, rigidCount, inflatableCount, shapeCount;
    Kept springIndices, springRestLengths, springStiffness, triangleIndices, triangleNormals;
    Kept rigid[9];
} Solver;

static int32_t buffer_bytes(Buffer* b) { return b->count * b->stride; }

static void buffer_read(Buffer* b, int32_t offset, void* to, int32_t bytes)
{
    if (offset < 0 || bytes <= 0 || offset + bytes > buffer_bytes(b)) return;
    if (b->d3d) { if (d3d_read) d3d_read(b->d3d, offset, to, bytes); }
    else memcpy(to, b->data + offset, bytes);
}

static void buffer_write(Buffer* b, int32_t offset, const void* from, int32_t bytes)
{
    if (offset < 0 || bytes <= 0 || offset + bytes > buffer_bytes(b)) return;
    if (b->d3d) { if (d3d_write) d3d_write(b->d3d, offset, (void*)from, bytes); }
    else memcpy(b->data + offset, from, bytes);
}

static int32_t min32(int32_t a, int32_t b) { return a < b ? a : b; }

/* Copies elements of one size between a solver array of capacity elements and a buffer, as the
 * copy description says (the whole buffer without one). */
static void copy_elements(Solver* s, char* array, int32_t size, Buffer* b, const CopyDesc* d, int set)
{
    if (!s || !array || !b) return;
    int32_t src = d ? d->srcOffset : 0, dst = d ? d->dstOffset : 0;
    int32_t count = d ? d->elementCount : b->count;
    int32_t solverOffset = set ? dst : src, bufferOffset = set ? src : dst;
    count = min32(count, s->desc.maxParticles - solverOffset);
    count = min32(count, b->stride ? buffer_bytes(b) / size - bufferOffset : 0);
    if (count <= 0 || solverOffset < 0 || bufferOffset < 0) return;
    if (set) buffer_read(b, bufferOffset * size, array + (size_t)solverOffset * size, count * size);
    else buffer_write(b, bufferOffset * size, array + (size_t)solverOffset * size, count * size);
}

static void keep(Kept* k, Buffer* b, int32_t bytes)
{
    free(k->data);
    k->data = 0;
    k->bytes = 0;
    if (!b) return;
    k->bytes = bytes < 0 ? buffer_bytes(b) : min32(bytes, buffer_bytes(b));
    k->data = calloc(1, k->bytes > 0 ? k->bytes : 1);
    buffer_read(b, 0, k->data, k->bytes);
}

static void give_back(Kept* k, Buffer* b)
{
    if (b && k->data) buffer_write(b, 0, k->data, min32(k->bytes, buffer_bytes(b)));
}

/* Library */
void* NvFlexInit(int32_t version, void* errorCallback, void* desc) { return calloc(1, sizeof(Library)); }
void NvFlexShutdown(void* library) { free(library); }

/* Solver */
void* NvFlexCreateSolver(void* library, SolverDesc* desc)
{
    Solver* s = calloc(1, sizeof(Solver));
    int32_t n = desc->maxParticles > 0 ? desc->maxParticles : 0;
    s->desc = *desc;
    s->particles = calloc(n + 1, 16);
    s->restParticles = calloc(n + 1, 16);
    s->velocities = calloc(n + 1, 12);
    s->phases = calloc(n + 1, 4);
    s->normals = calloc(n + 1, 16);
    s->active = calloc(n + 1, 4);
    s->params.numIterations = 3;
    s->params.gravity[1] = -9.8f;
    s->params.radius = 0.15f;
    s->params.solidRestDistance = 0.15f;
    s->params.fluidRestDistance = 0.1f;
    s->params.dynamicFriction = 0.1f;
    s->params.maxSpeed = 3.402823466e+38f;
    s->params.maxAcceleration = 100.0f;
    s->params.anisotropyScale = 1.0f;
    s->params.anisotropyMax = 2.0f;
    s->params.solidPressure = 1.0f;
    s->params.diffuseLifetime = 2.0f;
    s->params.relaxationFactor = 1.0f;
    return s;
}

int32_t NvFlexDestroySolver(void* solver)
{
    Solver* s = solver;
    int i;
    if (!s) return 0;
    free(s->particles); free(s->restParticles); free(s->velocities); free(s->phases); free(s->normals); free(s->active);
    free(s->springIndices.data); free(s->springRestLengths.data); free(s->springStiffness.data);
    free(s->triangleIndices.data); free(s->triangleNormals.data);
    for (i = 0; i < 9; i++) free(s->rigid[i].data);
    free(s);
    return 0;
}

/* No simulation: the particles stay where they were set. */
void NvFlexUpdateSolver(void* solver, float dt, int32_t substeps, int32_t enableTimers) { }

void NvFlexSetParams(void* solver, Params* p) { if (solver && p) ((Solver*)solver)->params = *p; }
void NvFlexGetParams(void* solver, Params* p) { if (solver && p) *p = ((Solver*)solver)->params; }

void NvFlexSetActive(void* solver, void* buffer, CopyDesc* d) { Solver* s = solver; if (s) copy_elements(s, s->active, 4, buffer, d, 1); }
void NvFlexGetActive(void* solver, void* buffer, CopyDesc* d) { Solver* s = solver; if (s) copy_elements(s, s->active, 4, buffer, d, 0); }
void NvFlexSetActiveCount(void* solver, int32_t n) { Solver* s = solver; if (s) s->activeCount = n < 0 ? 0 : min32(n, s->desc.maxParticles); }
int32_t NvFlexGetActiveCount(void* solver) { return solver ? ((Solver*)solver)->activeCount : 0; }

void NvFlexSetParticles(void* solver, void* buffer, CopyDesc* d) { Solver* s = solver; if (s) copy_elements(s, s->particles, 16, buffer, d, 1); }
void NvFlexGetParticles(void* solver, void* buffer, CopyDesc* d) { Solver* s = solver; if (s) copy_elements(s, s->particles, 16, buffer, d, 0); }
void NvFlexSetRestParticles(void* solver, void* buffer, CopyDesc* d) { Solver* s = solver; if (s) copy_elements(s, s->restParticles, 16, buffer, d, 1); }
void NvFlexGetRestParticles(void* solver, void* buffer, CopyDesc* d) { Solver* s = solver; if (s) copy_elements(s, s->restParticles, 16, buffer, d, 0); }
/* Without smoothing the smoothed positions are the positions. */
void NvFlexGetSmoothParticles(void* solver, void* buffer, CopyDesc* d) { Solver* s = solver; if (s) copy_elements(s, s->particles, 16, buffer, d, 0); }
void NvFlexSetVelocities(void* solver, void* buffer, CopyDesc* d) { Solver* s = solver; if (s) copy_elements(s, s->velocities, 12, buffer, d, 1); }
void NvFlexGetVelocities(void* solver, void* buffer, CopyDesc* d) { Solver* s = solver; if (s) copy_elements(s, s->velocities, 12, buffer, d, 0); }
void NvFlexSetPhases(void* solver, void* buffer, CopyDesc* d) { Solver* s = solver; if (s) copy_elements(s, s->phases, 4, buffer, d, 1); }
void NvFlexGetPhases(void* solver, void* buffer, CopyDesc* d) { Solver* s = solver; if (s) copy_elements(s, s->phases, 4, buffer, d, 0); }
void NvFlexSetNormals(void* solver, void* buffer, CopyDesc* d) { Solver* s = solver; if (s) copy_elements(s, s->normals, 16, buffer, d, 1); }
void NvFlexGetNormals(void* solver, void* buffer, CopyDesc* d) { Solver* s = solver; if (s) copy_elements(s, s->normals, 16, buffer, d, 0); }

void NvFlexSetSprings(void* solver, void* indices, void* restLengths, void* stiffness, int32_t n)
{
    Solver* s = solver;
    if (!s) return;
    s->springCount = n;
    keep(&s->springIndices, indices, n * 8);
    keep(&s->springRestLengths, restLengths, n * 4);
    keep(&s->springStiffness, stiffness, n * 4);
}

void NvFlexGetSprings(void* solver, void* indices, void* restLengths, void* stiffness, int32_t n)
{
    Solver* s = solver;
    if (!s) return;
    give_back(&s->springIndices, indices);
    give_back(&s->springRestLengths, restLengths);
    give_back(&s->springStiffness, stiffness);
}

void NvFlexSetDynamicTriangles(void* solver, void* indices, void* normals, int32_t numTris)
{
    Solver* s = solver;
    if (!s) return;
    s->triangleCount = numTris;
    keep(&s->triangleIndices, indices, numTris * 12);
    keep(&s->triangleNormals, normals, -1);
}

void NvFlexGetDynamicTriangles(void* solver, void* indices, void* normals, int32_t numTris)
{
    Solver* s = solver;
    if (!s) return;
    give_back(&s->triangleIndices, indices);
    give_back(&s->triangleNormals, normals);
}

void NvFlexSetInflatables(void* solver, void* startTris, void* numTris, void* restVolumes, void* overPressures, void* constraintScales, int32_t n)
{
    if (solver) ((Solver*)solver)->inflatableCount = n;
}

void NvFlexSetShapes(void* solver, void* geometry, void* positions, void* rotations, void* prevPositions, void* prevRotations, void* flags, int32_t numShapes)
{
    if (solver) ((Solver*)solver)->shapeCount = numShapes;
}

void NvFlexSetRigids(void* solver, void* offsets, void* indices, void* restPositions, void* restNormals, void* stiffness,
                     void* thresholds, void* creeps, void* rotations, void* translations, int32_t numRigids, int32_t numIndices)
{
    Solver* s = solver;
    void* given[9] = { offsets, indices, restPositions, restNormals, stiffness, thresholds, creeps, rotations, translations };
    int i;
    if (!s) return;
    s->rigidCount = numRigids;
    for (i = 0; i < 9; i++) keep(&s->rigid[i], given[i], -1);
}

void NvFlexGetRigids(void* solver, void* offsets, void* indices, void* restPositions, void* restNormals, void* stiffness,
                     void* thresholds, void* creeps, void* rotations, void* translations)
{
    Solver* s = solver;
    void* wanted[9] = { offsets, indices, restPositions, restNormals, stiffness, thresholds, creeps, rotations, translations };
    int i;
    if (!s) return;
    for (i = 0; i < 9; i++) give_back(&s->rigid[i], wanted[i]);
}

/* Nothing is simulated, so densities are zero and each particle's anisotropy is the unit axes
 * at the particle radius. */
void NvFlexGetDensities(void* solver, void* buffer, CopyDesc* d)
{
    Buffer* b = buffer;
    if (!solver || !b) return;
    char* zeros = calloc(1, buffer_bytes(b) + 1);
    buffer_write(b, 0, zeros, buffer_bytes(b));
    free(zeros);
}

void NvFlexGetAnisotropy(void* solver, void* q1, void* q2, void* q3, CopyDesc* d)
{
    Solver* s = solver;
    Buffer* q[3] = { q1, q2, q3 };
    int axis, i;
    if (!s) return;
    for (axis = 0; axis < 3; axis++)
    {
        Buffer* b = q[axis];
        if (!b || b->stride < 16) continue;
        for (i = 0; i < b->count; i++)
        {
            float v[4] = { 0, 0, 0, s->params.radius };
            v[axis] = 1.0f;
            buffer_write(b, i * b->stride, v, 16);
        }
    }
}

int32_t NvFlexGetDiffuseParticles(void* solver, void* p, void* v, void* count)
{
    int32_t zero = 0;
    if (count) buffer_write(count, 0, &zero, 4);
    return 0;
}

/* No contacts and no neighbours: counts are zero, the index maps are the identity. */
void NvFlexGetContacts(void* solver, void* planes, void* velocities, void* indices, void* counts)
{
    Buffer* b = counts;
    if (!b) return;
    char* zeros = calloc(1, buffer_bytes(b) + 1);
    buffer_write(b, 0, zeros, buffer_bytes(b));
    free(zeros);
}

void NvFlexGetNeighbors(void* solver, void* neighbors, void* counts, void* apiToInternal, void* internalToApi)
{
    Buffer* maps[2] = { apiToInternal, internalToApi };
    int m, i;
    NvFlexGetContacts(solver, 0, 0, 0, counts);
    for (m = 0; m < 2; m++)
        if (maps[m])
            for (i = 0; i < maps[m]->count; i++) buffer_write(maps[m], i * 4, &i, 4);
}

/* Meshes, distance fields and convex meshes: an id each, keeping the bounds given. */
typedef struct { uint32_t id; float lower[3], upper[3]; } Shape;
static Shape shapes[4096];
static int32_t shapeCount;

static uint32_t shape_create(void)
{
    if (shapeCount >= 4096) return 0;
    shapes[shapeCount].id = (uint32_t)(shapeCount + 1);
    return shapes[shapeCount++].id;
}

static void shape_bounds(uint32_t id, const float* lower, const float* upper)
{
    if (id == 0 || id > (uint32_t)shapeCount) return;
    if (lower) memcpy(shapes[id - 1].lower, lower, 12);
    if (upper) memcpy(shapes[id - 1].upper, upper, 12);
}

static void shape_get_bounds(uint32_t id, float* lower, float* upper)
{
    if (id == 0 || id > (uint32_t)shapeCount) return;
    if (lower) memcpy(lower, shapes[id - 1].lower, 12);
    if (upper) memcpy(upper, shapes[id - 1].upper, 12);
}

uint32_t NvFlexCreateTriangleMesh(void* library) { return shape_create(); }
void NvFlexDestroyTriangleMesh(void* library, uint32_t id) { }
void NvFlexUpdateTriangleMesh(void* library, uint32_t id, void* vertices, void* indices, int32_t numVertices, int32_t numTriangles, float* lower, float* upper) { shape_bounds(id, lower, upper); }
void NvFlexGetTriangleMeshBounds(void* library, uint32_t id, float* lower, float* upper) { shape_get_bounds(id, lower, upper); }
uint32_t NvFlexCreateDistanceField(void* library) { return shape_create(); }
void NvFlexDestroyDistanceField(void* library, uint32_t id) { }
void NvFlexUpdateDistanceField(void* library, uint32_t id, int32_t dimx, int32_t dimy, int32_t dimz, void* field) { }
uint32_t NvFlexCreateConvexMesh(void* library) { return shape_create(); }
void NvFlexDestroyConvexMesh(void* library, uint32_t id) { }
void NvFlexUpdateConvexMesh(void* library, uint32_t id, void* planes, int32_t numPlanes, float* lower, float* upper) { shape_bounds(id, lower, upper); }
void NvFlexGetConvexMeshBounds(void* library, uint32_t id, float* lower, float* upper) { shape_get_bounds(id, lower, upper); }

/* Buffers */
void* NvFlexAllocBuffer(void* library, int32_t elementCount, int32_t stride, int32_t type)
{
    Buffer* b = calloc(1, sizeof(Buffer));
    b->count = elementCount;
    b->stride = stride;
    b->data = calloc(1, (size_t)elementCount * stride + 1);
    return b;
}

void* NvFlexRegisterD3DBuffer(void* library, void* d3dBuffer, int32_t elementCount, int32_t stride)
{
    Buffer* b = NvFlexAllocBuffer(library, elementCount, stride, 1);
    b->d3d = d3dBuffer;
    return b;
}

void* NvFlexFreeBuffer(void* buffer)
{
    Buffer* b = buffer;
    if (b) { free(b->data); free(b); }
    return 0;
}

void NvFlexUnregisterD3DBuffer(void* buffer) { NvFlexFreeBuffer(buffer); }

/* A registered buffer maps as a copy of its bytes, written back on unmap. */
void* NvFlexMap(void* buffer, int32_t flags)
{
    Buffer* b = buffer;
    if (!b) return 0;
    if (b->d3d && d3d_read) d3d_read(b->d3d, 0, b->data, buffer_bytes(b));
    return b->data;
}

void NvFlexUnmap(void* buffer)
{
    Buffer* b = buffer;
    if (b && b->d3d && d3d_write) d3d_write(b->d3d, 0, b->data, buffer_bytes(b));
}
