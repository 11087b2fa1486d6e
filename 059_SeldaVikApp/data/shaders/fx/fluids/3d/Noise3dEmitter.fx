// Noise emitter of the 3D fluid (SeldaVik.Nodes.DX11.SceneGraph.NoiseEmitterFluid3d): adds a noise of
// FREQUENCY and OFFSET, scaled by STRENGTH, to the velocity volume (16x4x4 threads a group).

Texture3D<float4> SpeedVolume : SPEEDVOLUME;
RWTexture3D<float4> RWSpeedVolume : RWSPEEDVOLUME;

cbuffer cbEmitter
{
    float3 VolumeSize : VOLUMESIZE;
    float3 Frequency : FREQUENCY;
    float3 Offset : OFFSET;
    float Strength : STRENGTH;
};

[numthreads(16, 4, 4)]
void CS(uint3 id : SV_DispatchThreadID)
{
    float3 q = id / VolumeSize * Frequency + Offset;
    float3 noise = float3(sin(q.x * 6.2831853), sin(q.y * 6.2831853), sin(q.z * 6.2831853));
    RWSpeedVolume[id] = SpeedVolume[id] + float4(noise * Strength, 0);
}

technique11 Emit
{
    pass P0
    {
        SetComputeShader(CompileShader(cs_5_0, CS()));
    }
}
