/*
 * Declares one parameterless Update call that returns nothing.
 */
using SeldaVik.API;
using SeldaVik.Core.Engine.Nodes;

namespace SeldaVik.Graph.Interface
{
    public interface IPropertyParameter
    {
        void Update();
    }
}
