// Shader function library "iqNoise" (AppNodeLister: flt.sg.dispfunctioniqNoise.iqNoiseDisplace,
// flt.sg.pixelmatfunctioniqNoise.NoiseLuma, flt.sg.pixelmatfunctioniqNoise.NoiseRough): plainest
// form, a value noise as a displacer and as pixel materials. Its cbuffer holds the inputs.
cbuffer cbiqNoise
{
    float NoiseScale = 1;
    float NoiseAmount = 1;
};

float iqNoiseHash(float3 p)
{
    return frac(sin(dot(floor(p * NoiseScale), float3(12.9898, 78.233, 37.719))) * 43758.5453);
}

export float iqNoiseDisplace(float3 p, float3 n, uint iv)
{
    return iqNoiseHash(p) * NoiseAmount;
}

export void NoiseLuma(float3 p, inout float3 color, inout float roughness, inout float reflectivity)
{
    color *= iqNoiseHash(p) * NoiseAmount;
}

export void NoiseRough(float3 p, inout float3 color, inout float roughness, inout float reflectivity)
{
    roughness *= iqNoiseHash(p) * NoiseAmount;
}
