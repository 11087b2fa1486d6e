// Sprites forward material (flt.dx11.sg.fmat.sprites, SpriteAddNode): one sprite a point, from a
// geometry's vertices (RenderSprite*), or from a particle system's or a compute geometry's position
// buffer (RenderSpriteBuffer*), optionally coloured from the particles' colour buffer (*Color*) and
// sized from their size buffer (USESIZE). Plainest form: each point drawn where it is, in the
// sprite colour (times the sprite texture).

float4x4 tVP : VIEWPROJECTION;
float4x4 tW : WORLD;
float4 SpriteColor : SPRITECOLOR = 1;
float SpriteRadius : SPRITERADIUS = 0.01;
bool UseSize : USESIZE = false;

StructuredBuffer<float3> PositionBuffer : POSITIONBUFFER;
StructuredBuffer<float4> ColorBuffer : COLORBUFFER;
StructuredBuffer<float> SizeBuffer : SIZEBUFFER;
Texture2D SpriteTexture : SPRITETEXTURE;
SamplerState linearSampler
{
    Filter = MIN_MAG_MIP_LINEAR;
};

struct VSIn
{
    float4 pos : POSITION;
};

struct PSIn
{
    float4 pos : SV_Position;
    float4 color : COLOR0;
    float size : PSIZE;
};

PSIn VS(VSIn input)
{
    PSIn output;
    output.pos = mul(mul(input.pos, tW), tVP);
    output.color = SpriteColor;
    output.size = SpriteRadius;
    return output;
}

PSIn VS_Buffer(uint vid : SV_VertexID)
{
    PSIn output;
    output.pos = mul(mul(float4(PositionBuffer[vid], 1), tW), tVP);
    output.color = SpriteColor;
    output.size = UseSize ? SpriteRadius * SizeBuffer[vid] : SpriteRadius;
    return output;
}

PSIn VS_BufferColor(uint vid : SV_VertexID)
{
    PSIn output = VS_Buffer(vid);
    output.color = SpriteColor * ColorBuffer[vid];
    return output;
}

float4 PS(PSIn input) : SV_Target
{
    return input.color;
}

float4 PS_Textured(PSIn input) : SV_Target
{
    return input.color * SpriteTexture.Sample(linearSampler, float2(0.5, 0.5));
}

technique11 RenderSprite
{
    pass P0
    {
        SetVertexShader(CompileShader(vs_5_0, VS()));
        SetPixelShader(CompileShader(ps_5_0, PS()));
    }
}

technique11 RenderSpriteTextured
{
    pass P0
    {
        SetVertexShader(CompileShader(vs_5_0, VS()));
        SetPixelShader(CompileShader(ps_5_0, PS_Textured()));
    }
}

technique11 RenderSpriteBuffer
{
    pass P0
    {
        SetVertexShader(CompileShader(vs_5_0, VS_Buffer()));
        SetPixelShader(CompileShader(ps_5_0, PS()));
    }
}

technique11 RenderSpriteBufferColor
{
    pass P0
    {
        SetVertexShader(CompileShader(vs_5_0, VS_BufferColor()));
        SetPixelShader(CompileShader(ps_5_0, PS()));
    }
}

technique11 RenderSpriteBufferTextured
{
    pass P0
    {
        SetVertexShader(CompileShader(vs_5_0, VS_Buffer()));
        SetPixelShader(CompileShader(ps_5_0, PS_Textured()));
    }
}

technique11 RenderSpriteBufferColorTextured
{
    pass P0
    {
        SetVertexShader(CompileShader(vs_5_0, VS_BufferColor()));
        SetPixelShader(CompileShader(ps_5_0, PS_Textured()));
    }
}
