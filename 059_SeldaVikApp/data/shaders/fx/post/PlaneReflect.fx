// Plane reflection post unit (ReflectionPlane): blends REFLECTIONTEXTURE over INPUTTEXTURE.

Texture2D InputTexture : INPUTTEXTURE;
Texture2D ReflectionTexture : REFLECTIONTEXTURE;

SamplerState LinearSampler
{
    Filter = MIN_MAG_MIP_LINEAR;
    AddressU = Clamp;
    AddressV = Clamp;
};

float4 PS(float4 position : SV_Position, float2 uv : TEXCOORD0) : SV_Target
{
    return InputTexture.SampleLevel(LinearSampler, uv, 0) + ReflectionTexture.SampleLevel(LinearSampler, uv, 0);
}

technique11 PlaneReflect
{
    pass P0
    {
        SetPixelShader(CompileShader(ps_5_0, PS()));
    }
}
