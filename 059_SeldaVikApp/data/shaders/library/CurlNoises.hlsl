// Shader function library "CurlNoises" (AppNodeLister: flt.sg.forcefunctionCurlNoises.CurlIqNoise,
// flt.sg.forcefunctionCurlNoises.CurlSimplexNoise): plainest form, force functions of the particle's
// velocity and force, turning the velocity around a sine field.
cbuffer cbCurlNoises
{
    float CurlFrequency = 1;
    float CurlStrength = 1;
};

export float3 CurlIqNoise(float3 v, float3 force)
{
    return cross(sin(v.yzx * CurlFrequency), v) * CurlStrength;
}

export float3 CurlSimplexNoise(float3 v, float3 force)
{
    return cross(cos(v.zxy * CurlFrequency), v) * CurlStrength;
}
