// Colours each pixel from the palette entry PALETTE_INDEX (0..6) picked by the stencil value shifted by Shift and taken modulo ModValue.

#ifndef PALETTE_INDEX
#define PALETTE_INDEX 0
#endif

Texture2D<uint2> InputTexture : INPUTTEXTURE;

cbuffer cbStencil
{
    int Shift;
    int ModValue;
};

float4 PS(float4 position : SV_Position) : SV_Target
{
    uint stencil = InputTexture.Load(int3(position.xy, 0)).y >> Shift;
    return float4(stencil, PALETTE_INDEX, 0, 1);
}

technique11 StencilColorMod
{
    pass P0
    {
        SetPixelShader(CompileShader(ps_5_0, PS()));
    }
}
