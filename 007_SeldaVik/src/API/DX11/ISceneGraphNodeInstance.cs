using System;

namespace SeldaVik.API.DX11
{
    /// <summary>
    /// A node of the scene graph: it gets its scene graph container through AssignContainer and
    /// releases its device resources in Dispose.
    /// </summary>
    public interface ISceneGraphNodeInstance : INodeInstance<ISceneGraphNodeContainer>, IDisposable
    {
    }
}
