namespace SeldaVik.Graphics.Direct3D11.GpuGeometry
{
    /// <summary>
    /// A geometry modifier operator function: it maps the value a modifier computes (a displacement, a size) to another.
    /// </summary>
    public interface IOperatorFunction : IFunction
    {
    }
}
