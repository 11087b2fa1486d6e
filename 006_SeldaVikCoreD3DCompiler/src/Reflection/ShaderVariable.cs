namespace SeldaVik.Core.D3DCompiler.Reflection
{
    /// <summary>
    /// A global shader variable (always at global scope)
    /// </summary>
    public sealed class ShaderVariable
    {
        public string Name;
        public VariableKind Kind;
        public object DefaultValue;
        public int Location;
    }
}
