/*
 * Looks up node metadata by system name; a false return means no node was found.
 */
namespace SeldaVik.Runtime
{
    public interface IGlobalNodeLister
    {
        bool TryFindBySystemName(string systemname, out INodeMetadata metadata);
    }
}
