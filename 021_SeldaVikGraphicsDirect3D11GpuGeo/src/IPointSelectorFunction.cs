namespace SeldaVik.Graphics.Direct3D11.GpuGeometry
{
    /// <summary>
    /// A geometry modifier point selector function: it picks the points of a face that a modifier moves.
    /// </summary>
    public interface IPointSelectorFunction : IFunction
    {
    }
}
