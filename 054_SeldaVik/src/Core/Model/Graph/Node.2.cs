using SeldaVik.API;
using SeldaVik.Core.Base.Events;
using SeldaVik.Core.Model.Serialization;
using SeldaVik.Runtime;
using SeldaVik.Runtime.Graph;
using SeldaVik.Services;
using SharpDX;

namespace SeldaVik.Core.Model.Graph
{
    /// <summary>
    /// Handler signature for events that carry the affected node.
    /// </summary>
    public delegate void NodeEventDelegate(Node node);

}
