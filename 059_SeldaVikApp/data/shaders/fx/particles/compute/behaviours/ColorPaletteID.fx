// Writes each particle's colour from the palette buffer (ColorizePalette, node PaletteID).

cbuffer cbEmitData
{
    uint EmitCount;
    uint MaxParticles;
    uint EmitOffset;
    uint ThisFrameCount;
    uint ThisFrameStartOffset;
};

StructuredBuffer<float4> ColorPalette : COLORPALETTEBUFFER;
int ColorCount : COLORCOUNT;
int Offset : OFFSET;
int Divider : DIVIDER;

RWStructuredBuffer<float4> ColorBuffer : RWCOLORBUFFER;

[numthreads(64, 1, 1)]
void CS(uint3 id : SV_DispatchThreadID)
{
    ColorBuffer[id.x] = ColorPalette[(id.x / max(Divider, 1) + Offset) % max(ColorCount, 1)];
}

technique11 ColorPaletteID { pass P0 { SetComputeShader(CompileShader(cs_5_0, CS())); } }
