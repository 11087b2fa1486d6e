/*
 * Holds a node id and its parent node id, both fixed at construction, plus a mutable integer X/Y
 * position.
 */
using System;

using SharpDX;

namespace SeldaVik.Runtime.Graph
{
    public class StateNodeInfo
    {
        public readonly Guid Id;
        public readonly Guid ParentNodeId;


        public int X { get; set; }
        public int Y { get; set; }


        public StateNodeInfo(System.Guid id, System.Guid parentId)
        {
            this.Id = id;
            this.ParentNodeId = parentId;
        }

    }
}
