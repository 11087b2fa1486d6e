namespace EvveTo
{
    /// <summary>
    /// The shader manager as its users hold it; ShaderManager is the one implementation.
    /// </summary>
    public interface IShaderManager
    {
    }
}
