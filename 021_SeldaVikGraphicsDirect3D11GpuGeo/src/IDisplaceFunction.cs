namespace SeldaVik.Graphics.Direct3D11.GpuGeometry
{
    /// <summary>
    /// A geometry modifier displace function: it moves the vertices of the faces it is handed.
    /// </summary>
    public interface IDisplaceFunction : IFunction
    {
    }
}
