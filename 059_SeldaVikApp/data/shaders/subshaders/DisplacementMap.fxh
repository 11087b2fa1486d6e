// displacer subshader (EvveTo.Modules.SubShaders.DisplacementMap): the texture read at the position's xz (times Scale), scaled by Strength.
// Pasted into a modifier host; each property of the bag is the variable DisplacementMap_<Property>.

Texture2D DisplacementMap_Texture;
float2 DisplacementMap_Scale;
float DisplacementMap_Strength;
SamplerState DisplacementMap_Sampler
{
    Filter = MIN_MAG_MIP_LINEAR;
    AddressU = Wrap;
    AddressV = Wrap;
};

float DisplacementMap(float3 p, uint iv)
{
    return DisplacementMap_Texture.SampleLevel(DisplacementMap_Sampler, p.xz * DisplacementMap_Scale, 0).r * DisplacementMap_Strength;
}
