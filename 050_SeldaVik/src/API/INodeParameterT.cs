using SeldaVik.Runtime;

namespace SeldaVik.API
{
    /// <summary>
    /// Typed node parameter: the untyped contract plus a readable and writable Value.
    /// </summary>
    public interface INodeParameter<T> : INodeParameter, IParameter<T>
    {
    }
}
