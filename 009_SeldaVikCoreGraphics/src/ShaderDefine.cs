namespace SeldaVik.Core.Graphics
{
    /// <summary>
    /// A preprocessor define (name and value) that a shader part is meant to be compiled with.
    /// </summary>
    public sealed class ShaderDefine
    {
        public readonly string Name;
        public readonly string Value;

        public ShaderDefine(string name, string value)
        {
            this.Name = name;
            this.Value = value;
        }
    }
}
