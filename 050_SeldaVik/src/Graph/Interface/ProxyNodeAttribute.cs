using System;

namespace SeldaVik.Graph.Interface
{
    /// <summary>
    /// Marks a proxy node and names the node type whose instance it stands for.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class ProxyNodeAttribute : Attribute
    {
        public Type NodeType { get; set; }
    }
}
