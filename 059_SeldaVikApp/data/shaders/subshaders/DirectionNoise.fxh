// displacer subshader (EvveTo.Modules.SubShaders.DirectionNoise): noise of the position along Direction.
// Pasted into a modifier host; each property of the bag is the variable DirectionNoise_<Property>.

float3 DirectionNoise_Direction;
float DirectionNoise_Frequency;
float DirectionNoise_Strength;

float DirectionNoise(float3 p, uint iv)
{
    return sin(dot(p, DirectionNoise_Direction) * DirectionNoise_Frequency + frac(sin(dot(floor(p * DirectionNoise_Frequency), float3(12.9898, 78.233, 37.719))) * 43758.5453) * 6.2831853) * DirectionNoise_Strength;
}
