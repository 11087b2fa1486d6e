namespace SeldaVik.DX11.Interfaces
{
    /// <summary>
    /// An environment cube map resource, as the environment attachment binds it.
    /// </summary>
    public interface IEnvironmentMapObject : IResourceObject
    {
    }
}
