namespace SeldaVik.DX11.Interfaces
{
    /// <summary>
    /// A resource that holds a velocity field's Y component, as the AsVelocityY node hands it on.
    /// </summary>
    public interface IVelocityYObject : IResourceObject
    {
    }
}
