/*
 * Raises RebuildRequested with an IComputeGeometryObject as its event argument.
 */
using System;

namespace SeldaVik.DX11.SceneGraph
{
    public interface IComputeGeometryGenerator
    {
        event EventHandler<IComputeGeometryObject> RebuildRequested;
        
    }
}
