// Shader function library "clamp" (AppNodeLister: flt.sg.operatorfunctionclamp.AbsClamp): plainest
// form, the absolute displace amount clamped to a range.
cbuffer cbclamp
{
    float ClampMin = 0;
    float ClampMax = 1;
};

export float AbsClamp(float x)
{
    return clamp(abs(x), ClampMin, ClampMax);
}
