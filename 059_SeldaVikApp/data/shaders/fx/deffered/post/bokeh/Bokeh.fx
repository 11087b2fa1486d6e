// Bokeh sprites (EvveTo.PostProcessing.BokehSprites, loaded as "deffered.post.bokeh.Bokeh"):
// AppendSprites copies the color and appends a sprite for each bright, blurred pixel; RenderSprites
// draws each appended sprite as a point with the bokeh texture's color, additively.

struct Sprite
{
    float2 Position;
    float Radius;
    float4 Color;
};

Texture2D ColorTexture : COLORTEXTURE;
Texture2D DepthBlurTexture : DEPTHBLURTEXTURE;
Texture2D SpriteTexture : SPRITETEXTURE;
StructuredBuffer<Sprite> SpriteBuffer : SPRITEBUFFER;
AppendStructuredBuffer<Sprite> AppendSpriteBuffer : register(u1);
SamplerState LinearSampler { Filter = MIN_MAG_MIP_LINEAR; AddressU = Clamp; AddressV = Clamp; };

float2 TargetSize : TARGETSIZE;
float2 InvTargetSize : INVTARGETSIZE;
float MinBlur : MINBLUR;
float MinBrightness : MINBRIGTHNESS;
float MaxRadius : MAXRADIUS;
float ColorFallOff : COLORFALLOFF;
float DepthCutOff : DEPTHCUTOFF;

float4 PS_Append(float4 p : SV_Position) : SV_Target
{
    float2 uv = p.xy * InvTargetSize;
    float4 c = ColorTexture.SampleLevel(LinearSampler, uv, 0);
    float blur = DepthBlurTexture.SampleLevel(LinearSampler, uv, 0).r;
    if (blur > MinBlur && dot(c.rgb, float3(0.299, 0.587, 0.114)) > MinBrightness && blur < DepthCutOff)
    {
        Sprite s;
        s.Position = uv;
        s.Radius = blur * MaxRadius;
        s.Color = c * ColorFallOff;
        AppendSpriteBuffer.Append(s);
    }
    return c;
}

struct VSOut
{
    float4 Position : SV_Position;
    float4 Color : COLOR0;
};

VSOut VS_Render(uint id : SV_VertexID)
{
    Sprite s = SpriteBuffer[id];
    VSOut o;
    o.Position = float4(s.Position.x * 2 - 1, 1 - s.Position.y * 2, 0, 1);
    o.Color = s.Color;
    return o;
}

float4 PS_Render(VSOut i) : SV_Target
{
    return i.Color * SpriteTexture.SampleLevel(LinearSampler, float2(0.5, 0.5), 0);
}

technique11 AppendSprites
{
    pass P0
    {
        SetPixelShader(CompileShader(ps_5_0, PS_Append()));
    }
}

technique11 RenderSprites
{
    pass P0
    {
        SetVertexShader(CompileShader(vs_5_0, VS_Render()));
        SetPixelShader(CompileShader(ps_5_0, PS_Render()));
    }
}
