/*
 * Data pin instance that also exposes an untyped RawObject.
 */
using FeralTic.DX11;

using SeldaVik.Nodes.DX11;

using SeldaVik.DX11.Interfaces;
using SeldaVik.API;

using SeldaVik.Graph.Model;
using SeldaVik.Runtime.Graph;

namespace SeldaVik.DX11.SceneGraph
{
    public interface ISubObjectSourcePin : IDataPinInstance
    {
        object RawObject { get; }
    }
}
