namespace SeldaVik.Graphics.Direct3D11.GpuGeometry
{
    /// <summary>
    /// A geometry modifier predicate function: it tells which faces a modifier acts on.
    /// </summary>
    public interface IPredicateFunction : IFunction
    {
    }
}
