// Shader function library "operators" (AppNodeLister: flt.sg.operatorfunctionoperators.Absolute,
// flt.sg.operatorfunctionoperators.AbsGreater): plainest form, operators on the displace amount.
cbuffer cboperators
{
    float GreaterThreshold = 0;
};

export float Absolute(float x)
{
    return abs(x);
}

export float AbsGreater(float x)
{
    return abs(x) > GreaterThreshold ? abs(x) : 0;
}
