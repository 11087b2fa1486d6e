// direction subshader (EvveTo.Modules.SubShaders.Direction): moves the position along Direction by the amount.
// Pasted into a modifier host; each property of the bag is the variable Direction_<Property>.

float3 Direction_Direction;

float3 Direction(float3 p, float3 n, float d)
{
    return p + Direction_Direction * d;
}
