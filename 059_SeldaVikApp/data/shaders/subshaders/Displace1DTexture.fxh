// displacer subshader (EvveTo.Modules.SubShaders.Displace1DTexture): the 1D texture read at the vertex index (wrapped), scaled by Strength.
// Pasted into a modifier host; each property of the bag is the variable Displace1DTexture_<Property>.

Texture1D Displace1DTexture_Texture;
float Displace1DTexture_Strength;

float Displace1DTexture(float3 p, uint iv)
{
    uint w; Displace1DTexture_Texture.GetDimensions(w);
    return Displace1DTexture_Texture.Load(int2(iv % max(w, 1), 0)).r * Displace1DTexture_Strength;
}
