/*
 * Declares a binder that checks a node instance against its metadata and attaches string
 * parameters to a container.
 */
using SeldaVik.Runtime;

namespace SeldaVik.API
{
    public interface IParameterBinder
    {
        bool CanAttach(INodeMetadata metadata, INodeInstance instance);

        void Attach(INodeContainer instance, string[] parameters);
    }
}
