// The noise displace function of 028's DisplaceNoise (plainest form): the constants its Attach
// writes at register b2, in the layout of its cbDisplaceNoise, and the function its FunctionName
// names, which a modifier host calls on each point.
cbuffer cbDisplaceNoise : register(b2)
{
    float3 NoiseFrequency;
    float NoiseStrength;
    float3 NoiseOffset;
};

float3 iqNoiseDisplace(float3 position, float3 normal)
{
    return position;
}
