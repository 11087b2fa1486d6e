// Stand-in for FeralTic's DX11RenderObject (the FeralTic DX11 layer, see README.md): an object of
// a scene file (JSON): the primitive type, its descriptor's properties and the transforms it is
// drawn with.
using System.Collections.Generic;
using SharpDX;

namespace FeralTic.DX11
{
    public class DX11RenderObject
    {
        /// <summary>The PrimitiveType of the descriptor (DX11Primitives.GetDescriptorType).</summary>
        public string ObjectType { get; set; }

        public Dictionary<string, object> Descriptor { get; set; }

        public Matrix[] Transforms { get; set; }
    }
}
