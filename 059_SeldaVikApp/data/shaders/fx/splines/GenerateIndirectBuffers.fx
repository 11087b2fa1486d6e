// Turns the root count copied from an append buffer into the splines' indirect arguments
// (SplineOriginGenerator): GenerateDrawCall writes the draw arguments, GenerateDispatchCall the
// thread groups over the control points.

cbuffer cbSplines
{
    int VertexPerSpline : VERTEXPERSPLINE = 4;
    int ControlPointsPerSpline : CONTROLPOINTSPERSPLINE = 8;
};

ByteAddressBuffer RootCounterBuffer : ROOTCOUNTERBUFFER;
RWByteAddressBuffer RWDrawBuffer : RWDRAWBUFFER;

[numthreads(1, 1, 1)]
void CSDraw()
{
}

[numthreads(1, 1, 1)]
void CSDispatch()
{
}

technique11 GenerateDrawCall { pass P0 { SetComputeShader(CompileShader(cs_5_0, CSDraw())); } }
technique11 GenerateDispatchCall { pass P0 { SetComputeShader(CompileShader(cs_5_0, CSDispatch())); } }
