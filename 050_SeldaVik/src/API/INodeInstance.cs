namespace SeldaVik.API
{
    /// <summary>
    /// Marks the object a node creates at run time; containers and patches hold nodes through it
    /// before they know the container type.
    /// </summary>
    public interface INodeInstance
    {
    }
}
