// Shader function library "Constant" (AppNodeLister: flt.sg.dispfunctionConstant.Constant):
// plainest form, a displacer of one amount for every vertex.
cbuffer cbConstant
{
    float ConstantAmount = 1;
};

export float Constant(float3 p, float3 n, uint iv)
{
    return ConstantAmount;
}
