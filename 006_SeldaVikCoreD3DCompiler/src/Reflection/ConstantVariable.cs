/*
 * Describes one constant-buffer variable found by shader reflection: its name, value kind and
 * boxed default value.
 */
namespace SeldaVik.Core.D3DCompiler.Reflection
{
    public enum ConstantVariableKind
    {
        Float,
        Int,
        Bool,
        Vector2,
        Vector3,
        Matrix
    }

    public sealed class ConstantVariable
    {
        public string Name;
        public ConstantVariableKind Kind;
        public object DefaultValue;
    }
}
