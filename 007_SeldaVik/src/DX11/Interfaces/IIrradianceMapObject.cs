namespace SeldaVik.DX11.Interfaces
{
    /// <summary>
    /// An irradiance cube map resource, as the environment attachment binds it beside the environment map.
    /// </summary>
    public interface IIrradianceMapObject : IResourceObject
    {
    }
}
