// displacer subshader (EvveTo.Modules.SubShaders.NoiseDelay): noise of the position delayed in time along x: the phase moves with Time.
// Pasted into a modifier host; each property of the bag is the variable NoiseDelay_<Property>.

float3 NoiseDelay_Frequency;
float3 NoiseDelay_Offset;
float NoiseDelay_Strength;
float NoiseDelay_Time;

float NoiseDelay(float3 p, uint iv)
{
    float3 q = p * NoiseDelay_Frequency + NoiseDelay_Offset;
    return sin(q.x + NoiseDelay_Time) * cos(q.y - NoiseDelay_Time) * sin(q.z + NoiseDelay_Time * 0.5) * NoiseDelay_Strength;
}
