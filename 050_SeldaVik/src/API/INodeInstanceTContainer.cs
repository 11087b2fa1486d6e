/*
 * Lets a node instance receive a container of the type it expects through AssignContainer.
 */
namespace SeldaVik.API
{
    public interface INodeInstance<TContainer> : INodeInstance where TContainer : INodeContainer
    {
        void AssignContainer(TContainer container);
    }
}
