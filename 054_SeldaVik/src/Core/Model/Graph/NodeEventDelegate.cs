/*
 * Declares a callback type whose handlers receive a single Node.
 */
using SeldaVik.API;
using SeldaVik.Runtime;
using SeldaVik.Runtime.Graph;
using SharpDX;

namespace SeldaVik.Core.Model.Graph
{
    public delegate void NodeEventDelegate(Node node);

}
