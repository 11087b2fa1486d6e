using SeldaVik.Runtime.Graph;
using System;
using System.Linq;

namespace SeldaVik.Core.Model.Graph
{
    // This class describes the location of a node in the patch and its index
    //that can be used by the model to create an entire node from it's locational description

    public class NodeCreationArgs
    {
        readonly string name;
        readonly float x;
        readonly float y;
        readonly Guid uid;

        public string Name => name;

        public float X => x;

        public float Y => y;

        public Guid Uid => uid;

        /// <summary>
        /// Coordinates are taken as integers and stored as floats.
        /// </summary>
        public NodeCreationArgs(string name, int x, int y,Guid uid)
        {
            if (name == null) throw new ArgumentNullException("name");

            this.name = name;
            this.x = x;
            this.y = y;
            this.uid = uid;
        }

        /// <summary>
        /// Assigns a fresh unique id to each new node.
        /// </summary>
        public NodeCreationArgs(string name, int x, int y) : this(name, x, y, Guid.NewGuid())
        {

        }

        
    }
}
