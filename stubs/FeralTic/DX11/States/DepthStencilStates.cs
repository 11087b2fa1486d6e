// Stand-in for FeralTic's DepthStencilStates (the FeralTic DX11 layer, see README.md): the named
// depth stencil states of a device.
using SharpDX.Direct3D11;

namespace FeralTic.DX11
{
    public class DepthStencilStates : DX11StateCollection<DepthStencilState>
    {
        public DepthStencilStates(Device device) : base("DX11DepthStencilStates")
        {
            Disabled = Add("Disabled", Make(device, false, false, Comparison.Always));
            Add("LessEqualReadWrite", Make(device, true, true, Comparison.LessEqual));
            LessEqualReadOnly = Add("LessEqualReadOnly", Make(device, true, false, Comparison.LessEqual));
            Add("GreaterEqualReadWrite", Make(device, true, true, Comparison.GreaterEqual));
            Add("GreaterEqualReadOnly", Make(device, true, false, Comparison.GreaterEqual));
            WriteOnly = Add("WriteOnly", Make(device, true, true, Comparison.Always));
            Add("LessEqualReadWriteStencilReplace", Make(device, true, true, Comparison.LessEqual, Comparison.Always, StencilOperation.Replace));
            Add("GreaterEqualReadWriteStencilReplace", Make(device, true, true, Comparison.GreaterEqual, Comparison.Always, StencilOperation.Replace));
            Add("NoDepthStencilNotEqual", Make(device, false, false, Comparison.Always, Comparison.NotEqual, StencilOperation.Keep));
            Add("NoDepthStencilEqual", Make(device, false, false, Comparison.Always, Comparison.Equal, StencilOperation.Keep));
            Add("EqualReadOnly", Make(device, true, false, Comparison.Equal));
            Add("StencilReferenceValueReadOnlyNegatedZero", Make(device, false, false, Comparison.Always, Comparison.NotEqual, StencilOperation.Keep));
            StencilLess = Add("StencilLess", Make(device, false, false, Comparison.Always, Comparison.Less, StencilOperation.Keep));
            StencilIncrement = Add("StencilIncrement", Make(device, false, false, Comparison.Always, Comparison.Always, StencilOperation.Increment));
            LessStencilIncrement = Add("LessStencilIncrement", Make(device, true, false, Comparison.Less, Comparison.Always, StencilOperation.Increment));
        }

        public DepthStencilState Disabled { get; private set; }

        public DepthStencilState LessEqualReadOnly { get; private set; }

        public DepthStencilState WriteOnly { get; private set; }

        public DepthStencilState StencilLess { get; private set; }

        public DepthStencilState StencilIncrement { get; private set; }

        public DepthStencilState LessStencilIncrement { get; private set; }

        private static DepthStencilState Make(Device device, bool depth, bool write, Comparison comparison,
            Comparison? stencil = null, StencilOperation pass = StencilOperation.Keep)
        {
            var face = new DepthStencilOperationDescription
            {
                FailOperation = StencilOperation.Keep,
                DepthFailOperation = StencilOperation.Keep,
                PassOperation = pass,
                Comparison = stencil ?? Comparison.Always
            };
            return new DepthStencilState(device, new DepthStencilStateDescription
            {
                IsDepthEnabled = depth,
                DepthWriteMask = write ? DepthWriteMask.All : DepthWriteMask.Zero,
                DepthComparison = comparison,
                IsStencilEnabled = stencil.HasValue,
                StencilReadMask = 255,
                StencilWriteMask = 255,
                FrontFace = face,
                BackFace = face
            });
        }
    }
}
