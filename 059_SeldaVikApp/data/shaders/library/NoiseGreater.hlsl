// Shader function library "NoiseGreater" (AppNodeLister: flt.sg.pixelmatfunctionNoiseGreater.NoiseThreashold):
// plainest form, a pixel material that blacks out the colour where a sine noise is below a threshold.
cbuffer cbNoiseGreater
{
    float NoiseFrequency = 1;
    float NoiseThreshold = 0;
};

export void NoiseThreashold(float3 p, inout float3 color, inout float roughness, inout float reflectivity)
{
    color *= sin(p.x * NoiseFrequency) > NoiseThreshold ? 1 : 0;
}
