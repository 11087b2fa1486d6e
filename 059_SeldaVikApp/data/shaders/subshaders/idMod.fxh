// displacer subshader (EvveTo.Modules.SubShaders.idMod): the vertex index modulo Modulo, scaled by Strength.
// Pasted into a modifier host; each property of the bag is the variable idMod_<Property>.

int idMod_Modulo;
float idMod_Strength;

float idMod(float3 p, uint iv)
{
    return (float)(iv % (uint)max(idMod_Modulo, 1)) * idMod_Strength;
}
