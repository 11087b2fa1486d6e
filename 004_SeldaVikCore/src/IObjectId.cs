/*
 * Exposes an integer identifier named UniqueId for an object.
 */
namespace SeldaVik.Core
{
    public interface IObjectId
    {
        int UniqueId { get; }
    }
}
