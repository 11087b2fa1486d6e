// Host of the ForceField particle behaviour (ShaderManager host "particles.compute.behaviours.Field",
// flt.dx11.sg.particles.fx.funcfield): plainest form. The connected force function's library code
// is spliced in at the subshaders marker and its name at the forcefunction marker; the function is
// called with each particle's velocity and its force so far, and its result, scaled by the frame
// time, is added to the force.
cbuffer cbEmitData
{
    uint EmitCount;
    uint MaxParticles;
    uint EmitOffset;
    uint ThisFrameCount;
    uint ThisFrameStartOffset;
};

float DeltaTime : DELTATIME;

StructuredBuffer<float3> VelocityBuffer : VELOCITYBUFFER;
RWStructuredBuffer<float3> ForceBuffer : RWFORCEBUFFER;

#include <subshaders.fxh>

[numthreads(64, 1, 1)]
void CS_Accumulate(uint3 id : SV_DispatchThreadID)
{
    float3 v = VelocityBuffer[id.x];
    ForceBuffer[id.x] += 
#include <forcefunction.fxh>
    (v, ForceBuffer[id.x]) * DeltaTime;
}

technique11 ApplyAccumulate
{
    pass P0
    {
        SetComputeShader(CompileShader(cs_5_0, CS_Accumulate()));
    }
}
