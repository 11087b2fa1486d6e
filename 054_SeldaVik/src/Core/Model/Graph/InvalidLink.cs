/*
 * Records a connection by its two nodes and two pin names rather than by pin objects.
 * AbstractPatch keeps these records and drops any that name a node when that node is removed.
 */
using System;
using SeldaVik.Runtime.Graph;

namespace SeldaVik.Core.Model.Graph
{
    public class InvalidLink
    {
        private readonly INode node1, node2;
        private readonly string pinName1, pinName2;

        /// <summary>
        /// Both nodes are required and throw ArgumentNullException when null; the pin names may be
        /// null.
        /// </summary>
        public InvalidLink(INode node1, INode node2, string pinName1, string pinName2)
        {
            if (node1 == null) throw new ArgumentNullException("node1");
            if (node2 == null) throw new ArgumentNullException("node2");
            this.node1 = node1;
            this.node2 = node2;
            this.pinName1 = pinName1;
            this.pinName2 = pinName2;
        }

        public INode Node1 { get { return node1; } }
        public INode Node2 { get { return node2; } }
        public string PinName1 { get { return pinName1; } }
        public string PinName2 { get { return pinName2; } }
    }
}
