// SphereCollider (EvveTo.Particles.SphereCollider): writes the signed distance of each particle to
// the sphere SPHERE (center xyz, radius w) into the collision buffer; SIGN picks inside or outside.

cbuffer cbEmitData
{
    uint EmitCount;
    uint MaxParticles;
    uint EmitOffset;
    uint ThisFrameCount;
    uint ThisFrameStartOffset;
};

float4 Sphere : SPHERE;
float Sign : SIGN;
float Restitution : RESTITUTION;

struct ColliderInfo
{
    float DistanceToCollider;
    float3 ColliderNormal;
    float ColliderRestitution;
};

StructuredBuffer<float3> PositionBuffer : POSITIONBUFFER;
StructuredBuffer<float3> VelocityBuffer : VELOCITYBUFFER;
RWStructuredBuffer<ColliderInfo> CollisionBuffer : RWCOLLISIONBUFFER;

[numthreads(64, 1, 1)]
void CS(uint3 id : SV_DispatchThreadID)
{
    float3 d = PositionBuffer[id.x] - Sphere.xyz;
    ColliderInfo info;
    info.DistanceToCollider = Sign * (length(d) - Sphere.w);
    info.ColliderNormal = Sign * normalize(d);
    info.ColliderRestitution = Restitution;
    CollisionBuffer[id.x] = info;
}

technique11 SphereCollider { pass P0 { SetComputeShader(CompileShader(cs_5_0, CS())); } }
