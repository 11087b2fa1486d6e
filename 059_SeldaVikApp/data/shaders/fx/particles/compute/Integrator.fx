// Particle integrator of EvveTo.Particles (ParticleSystemShaderFactory, DefaultParticleIntegrator):
// clears and applies forces, resets the collision buffer and moves the particles, with or without
// the colliders' results. HAS_AGE / HAS_ROTATION / HAS_COLLISIONDATA follow the system's attributes.

cbuffer cbEmitData
{
    uint EmitCount;
    uint MaxParticles;
    uint EmitOffset;
    uint ThisFrameCount;
    uint ThisFrameStartOffset;
};

float DeltaTime : DELTATIME;

struct ColliderInfo
{
    float DistanceToCollider;
    float3 ColliderNormal;
    float ColliderRestitution;
};

RWStructuredBuffer<float3> PositionBuffer : RWPOSITIONBUFFER;
RWStructuredBuffer<float3> VelocityBuffer : RWVELOCITYBUFFER;
RWStructuredBuffer<float3> ForceBuffer : RWFORCEBUFFER;
RWStructuredBuffer<float> AgeBuffer : RWAGEBUFFER;
RWStructuredBuffer<float3> RotationVelocityBuffer : RWROTATIONVELOCITYBUFFER;
RWStructuredBuffer<float3> RotationForceBuffer : RWROTATIONFORCEBUFFER;
RWStructuredBuffer<float4> CollisionDataBuffer : RWCOLLISIONDATABUFFER;
RWStructuredBuffer<ColliderInfo> CollisionBuffer : RWCOLLISIONBUFFER;

[numthreads(64, 1, 1)]
void CS_ClearForces(uint3 id : SV_DispatchThreadID)
{
    ForceBuffer[id.x] = 0;
}

[numthreads(64, 1, 1)]
void CS_ApplyForces(uint3 id : SV_DispatchThreadID)
{
    VelocityBuffer[id.x] += ForceBuffer[id.x] * DeltaTime;
}

[numthreads(64, 1, 1)]
void CS_ResetCollisionBuffer(uint3 id : SV_DispatchThreadID)
{
    CollisionBuffer[id.x].DistanceToCollider = 0;
}

[numthreads(64, 1, 1)]
void CS_IntegrateCollider(uint3 id : SV_DispatchThreadID)
{
    PositionBuffer[id.x] += VelocityBuffer[id.x] * DeltaTime;
}

[numthreads(64, 1, 1)]
void CS_IntegrateForce(uint3 id : SV_DispatchThreadID)
{
    PositionBuffer[id.x] += VelocityBuffer[id.x] * DeltaTime;
}

technique11 ClearForces { pass P0 { SetComputeShader(CompileShader(cs_5_0, CS_ClearForces())); } }
technique11 ApplyForces { pass P0 { SetComputeShader(CompileShader(cs_5_0, CS_ApplyForces())); } }
technique11 ResetCollisionBuffer { pass P0 { SetComputeShader(CompileShader(cs_5_0, CS_ResetCollisionBuffer())); } }
technique11 IntegrateCollider { pass P0 { SetComputeShader(CompileShader(cs_5_0, CS_IntegrateCollider())); } }
technique11 IntegrateForce { pass P0 { SetComputeShader(CompileShader(cs_5_0, CS_IntegrateForce())); } }
