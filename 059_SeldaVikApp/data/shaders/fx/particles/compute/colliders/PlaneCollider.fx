// Writes the distance of each particle to the plane y = PLANEY into the collision buffer.

cbuffer cbEmitData
{
    uint EmitCount;
    uint MaxParticles;
    uint EmitOffset;
    uint ThisFrameCount;
    uint ThisFrameStartOffset;
};

float PlaneY : PLANEY;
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
    ColliderInfo info;
    info.DistanceToCollider = PositionBuffer[id.x].y - PlaneY;
    info.ColliderNormal = float3(0, 1, 0);
    info.ColliderRestitution = Restitution;
    CollisionBuffer[id.x] = info;
}

technique11 PlaneCollider { pass P0 { SetComputeShader(CompileShader(cs_5_0, CS())); } }
