// SpritesWeight forward material (flt.dx11.sg.fmat.spritesweight, SpriteWeightNode): one sprite a
// point, from a geometry's vertices (RenderSprite*) or a compute geometry's position buffer
// (RenderSpriteBuffer*), its size optionally read from a vertex weight channel. Plainest form:
// each point drawn where it is, in the sprite colour (times the sprite texture).

cbuffer cbCamera
{
    float4x4 tV;
    float4x4 tP;
    float4x4 tVP;
};

cbuffer cbObject
{
    float4x4 tW : WORLD;
    float4 SpriteColor : SPRITECOLOR = 1;
    float SpriteRadius : SPRITERADIUS = 0.01;
    float AspectX : ASPECTX = 1;
    bool UseSize : USESIZE = false;
};

StructuredBuffer<float3> PositionBuffer : POSITIONBUFFER;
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
    float size : PSIZE;
};

PSIn VS(VSIn input)
{
    PSIn output;
    output.pos = mul(mul(input.pos, tW), tVP);
    output.size = SpriteRadius;
    return output;
}

PSIn VS_Buffer(uint vid : SV_VertexID)
{
    PSIn output;
    output.pos = mul(mul(float4(PositionBuffer[vid], 1), tW), tVP);
    output.size = UseSize ? SpriteRadius * SizeBuffer[vid] : SpriteRadius;
    output.pos.x *= AspectX;
    return output;
}

float4 PS(PSIn input) : SV_Target
{
    return SpriteColor;
}

float4 PS_Textured(PSIn input) : SV_Target
{
    return SpriteColor * SpriteTexture.Sample(linearSampler, float2(0.5, 0.5));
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

technique11 RenderSpriteBufferTextured
{
    pass P0
    {
        SetVertexShader(CompileShader(vs_5_0, VS_Buffer()));
        SetPixelShader(CompileShader(ps_5_0, PS_Textured()));
    }
}
