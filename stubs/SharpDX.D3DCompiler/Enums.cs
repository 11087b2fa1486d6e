// Stand-in for the SharpDX.D3DCompiler reflection enums (not served here; see README.md), with
// SharpDX's values.
using System;

namespace SharpDX.D3DCompiler
{
    public enum ShaderVariableClass
    {
        Scalar = 0,
        Vector = 1,
        MatrixRows = 2,
        MatrixColumns = 3,
        Object = 4,
        Struct = 5
    }

    /// <summary>
    /// SharpDX defines many more variable types than these five, such as String, Texture and
    /// Sampler; this stub has only these.
    /// </summary>
    public enum ShaderVariableType
    {
        Void = 0,
        Bool = 1,
        Int = 2,
        Float = 3,
        UInt = 19
    }

    public enum ResourceReturnType
    {
        UNorm = 1,
        SNorm = 2,
        SInt = 3,
        UInt = 4,
        Float = 5,
        Mixed = 6,
        Double = 7,
        Continued = 8
    }

    public enum ShaderInputType
    {
        ConstantBuffer = 0,
        Texture = 2,
        Sampler = 3,
        UnorderedAccessViewRWTyped = 4,
        Structured = 5,
        UnorderedAccessViewRWStructured = 6,
        ByteAddress = 7,
        UnorderedAccessViewRWByteAddress = 8,
        UnorderedAccessViewAppendStructured = 9,
        UnorderedAccessViewConsumeStructured = 10,
        UnorderedAccessViewRWStructuredWithCounter = 11
    }

    public enum ConstantBufferType
    {
        ConstantBuffer = 0
    }

    [Flags]
    public enum ParameterFlags
    {
        None = 0,
        In = 1,
        Out = 2
    }
}
