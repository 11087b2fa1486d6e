// 3D fluid solver (NorroLin.Lib.FluidSolver3d, the flt.dx11.sg.res.fluid3d node): velocity volumes
// of DIMENSION cells (one thread a cell, 16x4x4 a group); divergence and pressure volumes a quarter
// as wide, each texel holding four cells along x in its four channels (one thread a texel).
// Plainest form: semi-Lagrangian advection (MacCormack-corrected), a spherical impulse, Jacobi
// pressure iterations and projection, with unit cell size and time step.

float4 Dimension : DIMENSION;
int Smoky : SMOKY;
float4 Position : POSITION;
float4 Drag : DRAG;

Texture3D<float4> SpeedTexture : SPEEDTEXTURE;
Texture3D<float4> SpeedAdvectTexture : SPEEDADVECTTEXTURE;
Texture3D<float4> DivergenceTexture : DIVERGENCETEXTURE;
Texture3D<float4> PressureTexture : PRESSURETEXTURE;
RWTexture3D<float4> RWSpeedTexture : RWSPEEDTEXTURE;
RWTexture3D<float4> RWDivergenceTexture : RWDIVERGENCETEXTURE;
RWTexture3D<float4> RWPressureTexture : RWPRESSURETEXTURE;
RWTexture3D<float> RWSpeedSizeTexture : RWSPEEDSIZETEXTURE;

SamplerState linearSampler
{
    Filter = MIN_MAG_MIP_LINEAR;
    AddressU = Clamp;
    AddressV = Clamp;
    AddressW = Clamp;
};

float4 SampleCell(Texture3D<float4> volume, float3 cell)
{
    return volume.SampleLevel(linearSampler, (cell + 0.5) / Dimension.xyz, 0);
}

float3 Speed(int3 cell)
{
    return SpeedTexture.Load(int4(cell, 0)).xyz;
}

float Pressure(int3 cell)
{
    cell = clamp(cell, 0, (int3)Dimension.xyz - 1);
    return PressureTexture.Load(int4(cell.x / 4, cell.yz, 0))[cell.x % 4];
}

[numthreads(16, 4, 4)]
void CS_Advect(uint3 id : SV_DispatchThreadID)
{
    RWSpeedTexture[id] = SampleCell(SpeedTexture, id - SpeedTexture[id].xyz);
}

[numthreads(16, 4, 4)]
void CS_AdvectBackward(uint3 id : SV_DispatchThreadID)
{
    RWSpeedTexture[id] = SampleCell(SpeedAdvectTexture, id + SpeedTexture[id].xyz);
}

[numthreads(16, 4, 4)]
void CS_AdvectMacCormack(uint3 id : SV_DispatchThreadID)
{
    float4 forward = SampleCell(SpeedTexture, id - SpeedTexture[id].xyz);
    RWSpeedTexture[id] = forward + 0.5 * (SpeedTexture[id] - SpeedAdvectTexture[id]);
}

[numthreads(16, 4, 4)]
void CS_DrawSphere(uint3 id : SV_DispatchThreadID)
{
    float inside = distance((id + 0.5) / Dimension.xyz, Position.xyz) < Position.w ? 1 : 0;
    RWSpeedTexture[id] = SpeedTexture[id] + Drag * inside;
}

[numthreads(16, 4, 4)]
void CS_Divergence(uint3 id : SV_DispatchThreadID)
{
    float4 result;
    for (int i = 0; i < 4; i++)
    {
        int3 c = int3(id.x * 4 + i, id.yz);
        result[i] = 0.5 * (Speed(c + int3(1, 0, 0)).x - Speed(c - int3(1, 0, 0)).x
            + Speed(c + int3(0, 1, 0)).y - Speed(c - int3(0, 1, 0)).y
            + Speed(c + int3(0, 0, 1)).z - Speed(c - int3(0, 0, 1)).z);
    }
    RWDivergenceTexture[id] = result;
}

[numthreads(16, 4, 4)]
void CS_Jacobi(uint3 id : SV_DispatchThreadID)
{
    float4 divergence = DivergenceTexture[id];
    float4 result;
    for (int i = 0; i < 4; i++)
    {
        int3 c = int3(id.x * 4 + i, id.yz);
        result[i] = (Pressure(c + int3(1, 0, 0)) + Pressure(c - int3(1, 0, 0))
            + Pressure(c + int3(0, 1, 0)) + Pressure(c - int3(0, 1, 0))
            + Pressure(c + int3(0, 0, 1)) + Pressure(c - int3(0, 0, 1)) - divergence[i]) / 6;
    }
    RWPressureTexture[id] = result;
}

[numthreads(16, 4, 4)]
void CS_Project(uint3 id : SV_DispatchThreadID)
{
    for (int i = 0; i < 4; i++)
    {
        int3 c = int3(id.x * 4 + i, id.yz);
        float3 gradient = 0.5 * float3(Pressure(c + int3(1, 0, 0)) - Pressure(c - int3(1, 0, 0)),
            Pressure(c + int3(0, 1, 0)) - Pressure(c - int3(0, 1, 0)),
            Pressure(c + int3(0, 0, 1)) - Pressure(c - int3(0, 0, 1)));
        float4 speed = SpeedTexture.Load(int4(c, 0));
        speed.xyz -= gradient;
        RWSpeedTexture[c] = speed;
        RWSpeedSizeTexture[c] = length(speed.xyz);
    }
}

technique11 Advect { pass P0 { SetComputeShader(CompileShader(cs_5_0, CS_Advect())); } }
technique11 AdvectBackward { pass P0 { SetComputeShader(CompileShader(cs_5_0, CS_AdvectBackward())); } }
technique11 AdvectMacCormack { pass P0 { SetComputeShader(CompileShader(cs_5_0, CS_AdvectMacCormack())); } }
technique11 DrawSphere { pass P0 { SetComputeShader(CompileShader(cs_5_0, CS_DrawSphere())); } }
technique11 Divergence { pass P0 { SetComputeShader(CompileShader(cs_5_0, CS_Divergence())); } }
technique11 Jacobi { pass P0 { SetComputeShader(CompileShader(cs_5_0, CS_Jacobi())); } }
technique11 Project { pass P0 { SetComputeShader(CompileShader(cs_5_0, CS_Project())); } }
