// displacer subshader (EvveTo.Modules.SubShaders.attractorNoise): value noise of the position, faded out with the distance from the attractor.
// Pasted into a modifier host; each property of the bag is the variable attractorNoise_<Property>.

float3 attractorNoise_Position;
float attractorNoise_Radius;
float attractorNoise_Frequency;
float attractorNoise_Strength;

float attractorNoise(float3 p, uint iv)
{
    float3 q = p * attractorNoise_Frequency;
    float n = frac(sin(dot(floor(q), float3(12.9898, 78.233, 37.719))) * 43758.5453) * 2 - 1;
    return n * saturate(1 - length(p - attractorNoise_Position) / max(attractorNoise_Radius, 0.0001)) * attractorNoise_Strength;
}
