// Shader function library "clampthr" (AppNodeLister: flt.sg.operatorfunctionclampthr.ClampToZero):
// plainest form, the displace amount, or zero below a threshold.
cbuffer cbclampthr
{
    float ZeroThreshold = 0;
};

export float ClampToZero(float x)
{
    return x < ZeroThreshold ? 0 : x;
}
