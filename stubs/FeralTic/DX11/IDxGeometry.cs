// Stand-in for FeralTic's IDxGeometry (the FeralTic DX11 layer, see README.md): something that
// sets up the input assembler and draws; here drawing sets state only.
using System;
using SharpDX;
using SharpDX.D3DCompiler;
using SharpDX.Direct3D;
using SharpDX.Direct3D11;

namespace FeralTic.DX11
{
    public interface IDxGeometry : IDisposable
    {
        /// <summary>The vertex elements a shader's input signature is matched with.</summary>
        InputElement[] InputLayout { get; set; }

        PrimitiveTopology Topology { get; set; }

        bool HasBoundingBox { get; set; }

        BoundingBox BoundingBox { get; set; }

        /// <summary>A name of the kind of primitive ("Box", "Delaunay" …).</summary>
        string PrimitiveType { get; set; }

        object Tag { get; set; }

        /// <summary>Makes the input layout of this geometry's elements for a pass's input signature, unless one is given; false when none can be made.</summary>
        bool ValidateLayout(ShaderSignature signature, ref InputLayout layout);

        void Bind(RenderContext context, InputLayout layout);

        void Draw(RenderContext context);

        /// <summary>A geometry sharing this one's buffers, whose own settings (topology, drawer) may then change.</summary>
        IDxGeometry ShallowCopy();
    }
}
