/*
 * Describes a parameter exposed from a node, with an Update that reports a bool, its node, its raw
 * parameter and whether it is connected.
 */
using SeldaVik.Core.Model.Graph;
using SeldaVik.Runtime.Graph;

namespace SeldaVik.Graph.Model.Automaton
{
    public interface IExposedParameter
    {
        bool Update();

        SeldaVik.Core.Model.Graph.Node Node { get; }

        SeldaVik.API.INodeParameter RawParameter { get; }

        bool IsConnected { get; }
    }
}
