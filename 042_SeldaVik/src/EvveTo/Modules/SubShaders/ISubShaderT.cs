namespace EvveTo.Modules.SubShaders
{
    /// <summary>
    /// A subshader with its property bag.
    /// </summary>
    public interface ISubShader<TProperties> : ISubShader
    {
        TProperties Properties { get; }
    }
}
