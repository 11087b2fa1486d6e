// Stand-in for FeralTic's AbstractPrimitiveDescriptor (the FeralTic DX11 layer, see README.md): a
// primitive described by its properties, named by PrimitiveType, that builds its own geometry.
using System.Collections.Generic;

namespace FeralTic.DX11.Geometry
{
    public abstract class AbstractPrimitiveDescriptor
    {
        public abstract string PrimitiveType { get; }

        /// <summary>Sets the descriptor from the properties a scene file gives by name.</summary>
        public abstract void Initialize(Dictionary<string, object> properties);

        public abstract IDxGeometry GetGeometry(RenderDevice device);
    }
}
