// displacer subshader (EvveTo.Modules.SubShaders.Attractor): strength near Position, fading to zero at Radius.
// Pasted into a modifier host; each property of the bag is the variable Attractor_<Property>.

float3 Attractor_Position;
float Attractor_Radius;
float Attractor_Strength;

float Attractor(float3 p, uint iv)
{
    return saturate(1 - length(p - Attractor_Position) / max(Attractor_Radius, 0.0001)) * Attractor_Strength;
}
