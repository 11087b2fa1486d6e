// displacer subshader (EvveTo.Modules.SubShaders.iqNoiseFFT): value noise of the position scaled by the spectrum (1D texture) at the vertex index.
// Pasted into a modifier host; each property of the bag is the variable iqNoiseFFT_<Property>.

Texture1D iqNoiseFFT_Texture;
float iqNoiseFFT_Frequency;
float iqNoiseFFT_Strength;

float iqNoiseFFT(float3 p, uint iv)
{
    uint w; iqNoiseFFT_Texture.GetDimensions(w);
    float3 q = p * iqNoiseFFT_Frequency;
    float n = frac(sin(dot(floor(q), float3(12.9898, 78.233, 37.719))) * 43758.5453) * 2 - 1;
    return n * iqNoiseFFT_Texture.Load(int2(iv % max(w, 1), 0)).r * iqNoiseFFT_Strength;
}
