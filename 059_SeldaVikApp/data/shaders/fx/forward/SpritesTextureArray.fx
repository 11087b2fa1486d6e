// Particle sprites (SeldaVik.DX11.SceneGraph.Nodes.SpriteArrayNode): one point a particle from
// POSITIONBUFFER, expanded to a SPRITERADIUS quad, colored SPRITECOLOR times SPRITETEXTURE. The Misc
// techniques read MISCIDBUFFER, the Selection ones draw only the selected particles; ENABLE_SIZE
// scales each sprite by SIZEBUFFER.

float4x4 tVP : VIEWPROJECTION;
float4x4 tW : WORLD;
float Radius : SPRITERADIUS;
float4 SpriteColor : SPRITECOLOR;
Texture2DArray SpriteTexture : SPRITETEXTURE;
SamplerState LinearSampler { Filter = MIN_MAG_MIP_LINEAR; AddressU = Clamp; AddressV = Clamp; };

StructuredBuffer<float3> PositionBuffer : POSITIONBUFFER;
StructuredBuffer<uint> MiscIdBuffer : MISCIDBUFFER;
StructuredBuffer<uint> SelectionBuffer : SELECTIONBUFFER;
#if ENABLE_SIZE == 1
StructuredBuffer<float> SizeBuffer : SIZEBUFFER;
#endif

struct VSOut
{
    float4 Position : SV_Position;
    float Slice : TEXCOORD0;
};

VSOut Sprite(uint particle, uint slice)
{
    VSOut o;
    float size = Radius;
#if ENABLE_SIZE == 1
    size *= SizeBuffer[particle];
#endif
    o.Position = mul(mul(float4(PositionBuffer[particle], 1), tW), tVP);
    o.Position.xy += size;
    o.Slice = slice;
    return o;
}

VSOut VS_Simple(uint id : SV_VertexID) { return Sprite(id, 0); }
VSOut VS_Misc(uint id : SV_VertexID) { return Sprite(id, MiscIdBuffer[id]); }
VSOut VS_Selection(uint id : SV_VertexID) { return Sprite(SelectionBuffer[id], 0); }
VSOut VS_MiscSelection(uint id : SV_VertexID) { uint p = SelectionBuffer[id]; return Sprite(p, MiscIdBuffer[p]); }

float4 PS(VSOut i) : SV_Target
{
    return SpriteColor * SpriteTexture.Sample(LinearSampler, float3(0.5, 0.5, i.Slice));
}

technique11 RenderSimple { pass P0 { SetVertexShader(CompileShader(vs_5_0, VS_Simple())); SetPixelShader(CompileShader(ps_5_0, PS())); } }
technique11 RenderMisc { pass P0 { SetVertexShader(CompileShader(vs_5_0, VS_Misc())); SetPixelShader(CompileShader(ps_5_0, PS())); } }
technique11 RenderSelection { pass P0 { SetVertexShader(CompileShader(vs_5_0, VS_Selection())); SetPixelShader(CompileShader(ps_5_0, PS())); } }
technique11 RenderMiscSelection { pass P0 { SetVertexShader(CompileShader(vs_5_0, VS_MiscSelection())); SetPixelShader(CompileShader(ps_5_0, PS())); } }
