// direction subshader (EvveTo.Modules.SubShaders.Gravity): moves the position towards Center by the amount.
// Pasted into a modifier host; each property of the bag is the variable Gravity_<Property>.

float3 Gravity_Center;

float3 Gravity(float3 p, float3 n, float d)
{
    float3 v = Gravity_Center - p;
    return p + (length(v) > 0 ? normalize(v) : 0) * d;
}
