// Stand-in for FeralTic's DX11BaseGeometry (the FeralTic DX11 layer, see README.md): what every
// geometry keeps (device, layout, topology, bounds, kind and tag).
using System;
using System.Linq;
using SharpDX;
using SharpDX.D3DCompiler;
using SharpDX.Direct3D;
using SharpDX.Direct3D11;

namespace FeralTic.DX11.Resources
{
    public abstract class DX11BaseGeometry : IDxGeometry
    {
        protected DxDevice device;

        protected DX11BaseGeometry(DxDevice device, bool hasBoundingBox = false)
        {
            this.device = device;
            HasBoundingBox = hasBoundingBox;
            Topology = PrimitiveTopology.TriangleList;
            InputLayout = new InputElement[0];
            PrimitiveType = string.Empty;
        }

        public virtual InputElement[] InputLayout { get; set; }

        public PrimitiveTopology Topology { get; set; }

        public bool HasBoundingBox { get; set; }

        public BoundingBox BoundingBox { get; set; }

        public string PrimitiveType { get; set; }

        public object Tag { get; set; }

        /// <summary>
        /// The layout fits when every input of the signature (system values aside) has an element
        /// of the same semantic name and index; a layout already given is kept.
        /// </summary>
        public bool ValidateLayout(ShaderSignature signature, ref InputLayout layout)
        {
            if (layout != null)
                return true;
            if (signature == null)
                return false;
            using (var reflection = new ShaderReflection(signature.Data))
            {
                for (var i = 0; i < reflection.Description.InputParameters; i++)
                {
                    var input = reflection.GetInputParameterDescription(i);
                    if (input.SemanticName.StartsWith("SV_", StringComparison.OrdinalIgnoreCase))
                        continue;
                    if (!InputLayout.Any(e => string.Equals(e.SemanticName, input.SemanticName, StringComparison.OrdinalIgnoreCase) && e.SemanticIndex == input.SemanticIndex))
                        return false;
                }
            }
            layout = new InputLayout(device.Device, signature.Data, InputLayout);
            return true;
        }

        public abstract void Bind(RenderContext context, InputLayout layout);

        public abstract void Draw(RenderContext context);

        public abstract IDxGeometry ShallowCopy();

        public abstract void Dispose();
    }
}
