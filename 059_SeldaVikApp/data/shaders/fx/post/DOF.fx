// Depth of field (SeldaVik.DX11.SceneGraph.DOFNode): pass 0 writes the depth blur (0 sharp .. 1 blurred)
// from the view depth; pass 1 mixes the input with its blurred copy by that amount.

Texture2D InputTexture : INPUTTEXTURE;
Texture2D BlurTexture : BLURTEXTURE;
Texture2D<float> DepthBlurTexture : DEPTHBLURTEXTURE;
Texture2D<float> DepthTexture : DEPTHTEXTURE;

cbuffer cbParams
{
    float2 NearFar;
    float FocusDistance;
    float FocusRange;
};

float PS_DepthBlur(float4 p : SV_Position) : SV_Target
{
    float d = DepthTexture.Load(int3(p.xy, 0));
    float z = NearFar.x * NearFar.y / (NearFar.y - d * (NearFar.y - NearFar.x));
    return saturate((abs(z - FocusDistance) - FocusRange) / max(FocusRange, 0.0001));
}

float4 PS_Composite(float4 p : SV_Position) : SV_Target
{
    float amount = DepthBlurTexture.Load(int3(p.xy, 0));
    return lerp(InputTexture.Load(int3(p.xy, 0)), BlurTexture.Load(int3(p.xy, 0)), amount);
}

technique11 DOF
{
    pass DepthBlur
    {
        SetPixelShader(CompileShader(ps_5_0, PS_DepthBlur()));
    }
    pass Composite
    {
        SetPixelShader(CompileShader(ps_5_0, PS_Composite()));
    }
}
