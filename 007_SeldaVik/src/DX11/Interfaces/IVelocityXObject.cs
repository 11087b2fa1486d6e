namespace SeldaVik.DX11.Interfaces
{
    /// <summary>
    /// A resource that holds a velocity field's X component, as the AsVelocityX node hands it on.
    /// </summary>
    public interface IVelocityXObject : IResourceObject
    {
    }
}
