/*
 * Enumerations shared by the reflection types: parameter direction, resource kind and access mode,
 * and the eight variable kinds onto which HLSL scalars, float vectors and 4x4 matrices are mapped.
 */
namespace SeldaVik.Core.D3DCompiler.Reflection
{
    public enum ParameterDirection
    {
        In,
        Out,
        InOut
    }

    public enum ShaderResourceKind
    {
        StructuredBuffer,
        ByteAddressBuffer,
        Texture1D,
        Texture2D,
        Texture3D,
        TextureCube,
        Sampler
    }

    public enum ShaderResourceMode
    {
        Read,
        ReadWrite
    }

    public enum VariableKind
    {
        Float,
        Int,
        UnsignedInt,
        Bool,
        Vector2,
        Vector3,
        Vector4,
        Matrix
    }
}
