namespace SeldaVik.DX11.Interfaces
{
    /// <summary>
    /// A resource that holds a velocity field's X and Y components, as the AsVelocityXY node hands it on.
    /// </summary>
    public interface IVelocityXYObject : IResourceObject
    {
    }
}
