// Shader function library "noiseAxisDelay" (AppNodeLister: flt.sg.dispfunctionnoiseAxisDelay.NoiseDelayX):
// plainest form, a displacer waving along x, delayed by the position.
cbuffer cbnoiseAxisDelay
{
    float DelayFrequency = 1;
    float DelayPhase = 0;
    float DelayAmount = 1;
};

export float NoiseDelayX(float3 p, float3 n, uint iv)
{
    return sin(p.x * DelayFrequency + DelayPhase) * DelayAmount;
}
