/*
 * A resource object that also carries an integer index.
 */
namespace SeldaVik.DX11.SceneGraph
{
    using SeldaVik.DX11.Interfaces;

    public interface IIndexableTextureObject : IResourceObject
    {
        int Index { get; }
    }
}
