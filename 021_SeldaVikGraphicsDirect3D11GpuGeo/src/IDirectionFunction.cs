namespace SeldaVik.Graphics.Direct3D11.GpuGeometry
{
    /// <summary>
    /// A geometry modifier direction function: it gives the direction along which a modifier moves a face.
    /// </summary>
    public interface IDirectionFunction : IFunction
    {
    }
}
