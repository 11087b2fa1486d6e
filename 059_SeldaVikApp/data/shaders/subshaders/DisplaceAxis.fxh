// displacer subshader (EvveTo.Modules.SubShaders.DisplaceAxis): the position projected on the axis, scaled by Strength.
// Pasted into a modifier host; each property of the bag is the variable DisplaceAxis_<Property>.

float3 DisplaceAxis_Axis;
float DisplaceAxis_Strength;

float DisplaceAxis(float3 p, uint iv)
{
    return dot(p, DisplaceAxis_Axis) * DisplaceAxis_Strength;
}
