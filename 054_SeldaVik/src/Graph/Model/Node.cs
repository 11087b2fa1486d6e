/*
 * Defines NodeDelegate, a callback signature that takes one graph Node and returns nothing.
 */
using SeldaVik.API;
using SeldaVik.Core.Engine.Nodes;
using SeldaVik.Core.Interfaces;
using SeldaVik.Core.Model.Graph;
using SeldaVik.Runtime;
using SeldaVik.Runtime.Graph;
using SharpDX;

namespace SeldaVik.Graph.Model
{
    public delegate void NodeDelegate(SeldaVik.Core.Model.Graph.Node node);
}
