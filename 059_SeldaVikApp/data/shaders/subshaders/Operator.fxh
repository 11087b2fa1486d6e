// operator subshader (EvveTo.Modules.SubShaders.Operator): scales and offsets the displacement amount.
// Pasted into a modifier host; each property of the bag is the variable Operator_<Property>.

float Operator_Multiply;
float Operator_Add;

float Operator(float d)
{
    return d * Operator_Multiply + Operator_Add;
}
