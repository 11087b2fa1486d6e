// Plainest source for the texel-fetch pixel shader (014 DefaultShaders): the input texel at the
// pixel's position.

Texture2D inputTexture : register(t0);

float4 PS(float4 position : SV_Position) : SV_Target
{
    return inputTexture.Load(int3(position.xy, 0));
}
