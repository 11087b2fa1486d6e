namespace SeldaVik.DX11.Interfaces
{
    /// <summary>
    /// A normal map resource that material nodes accept.
    /// </summary>
    public interface INormalMapObject : IResourceObject
    {
    }
}
