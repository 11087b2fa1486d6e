namespace SeldaVik.Core.DX11.Interfaces
{
    public interface ISkinnedGeometryFactory
    {
        /// <summary>
        /// Create a new instance of <see cref="ISkinnedGeometry"/>. Never Null
        /// </summary>
        /// <returns>An instance of <see cref="ISkinnedGeometry"/>. Never Null</returns>
        ISkinnedGeometry Create();
    }
}
