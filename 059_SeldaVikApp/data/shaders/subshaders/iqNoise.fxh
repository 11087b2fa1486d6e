// displacer subshader (EvveTo.Modules.SubShaders.iqNoise): smooth value noise of the position (cubic interpolation of hashed lattice values).
// Pasted into a modifier host; each property of the bag is the variable iqNoise_<Property>.

float3 iqNoise_Frequency;
float3 iqNoise_Offset;
float iqNoise_Strength;

float iqNoise(float3 p, uint iv)
{
    float3 q = p * iqNoise_Frequency + iqNoise_Offset;
    float3 i = floor(q);
    float3 f = frac(q);
    f = f * f * (3 - 2 * f);
    float n = i.x + i.y * 57 + i.z * 113;
    float a = lerp(lerp(frac(sin(n) * 43758.5453), frac(sin(n + 1) * 43758.5453), f.x), lerp(frac(sin(n + 57) * 43758.5453), frac(sin(n + 58) * 43758.5453), f.x), f.y);
    float b = lerp(lerp(frac(sin(n + 113) * 43758.5453), frac(sin(n + 114) * 43758.5453), f.x), lerp(frac(sin(n + 170) * 43758.5453), frac(sin(n + 171) * 43758.5453), f.x), f.y);
    return (lerp(a, b, f.z) * 2 - 1) * iqNoise_Strength;
}
