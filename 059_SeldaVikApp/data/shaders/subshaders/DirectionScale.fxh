// direction subshader (EvveTo.Modules.SubShaders.DirectionScale): moves the position away from the origin, by the amount times Scale on each axis.
// Pasted into a modifier host; each property of the bag is the variable DirectionScale_<Property>.

float3 DirectionScale_Scale;

float3 DirectionScale(float3 p, float3 n, float d)
{
    return p + p * DirectionScale_Scale * d;
}
