// Stand-in for FeralTic's BlendStates (the FeralTic DX11 layer, see README.md): the named blend
// states of a device.
using SharpDX.Direct3D11;

namespace FeralTic.DX11
{
    public class BlendStates : DX11StateCollection<BlendState>
    {
        public BlendStates(Device device) : base("DX11BlendStates")
        {
            Add("NoBlending", Make(device, false, BlendOption.One, BlendOption.Zero, BlendOperation.Add));
            Add("Normal", Make(device, true, BlendOption.SourceAlpha, BlendOption.InverseSourceAlpha, BlendOperation.Add));
            Additive = Add("Additive", Make(device, true, BlendOption.SourceAlpha, BlendOption.One, BlendOperation.Add));
            Add("PremultipliedAlpha", Make(device, true, BlendOption.One, BlendOption.InverseSourceAlpha, BlendOperation.Add));
            Add("AdditiveAlpha", Make(device, true, BlendOption.One, BlendOption.One, BlendOperation.Add));
            Add("Multiply", Make(device, true, BlendOption.DestinationColor, BlendOption.Zero, BlendOperation.Add));
            Add("TargetAlphaBlend", Make(device, true, BlendOption.DestinationAlpha, BlendOption.InverseDestinationAlpha, BlendOperation.Add));
            Add("ConstantAlphaBlend", Make(device, true, BlendOption.BlendFactor, BlendOption.InverseBlendFactor, BlendOperation.Add));
            Add("ReplaceAlpha", Make(device, false, BlendOption.One, BlendOption.Zero, BlendOperation.Add, ColorWriteMaskFlags.Alpha));
            Add("Keep", Make(device, false, BlendOption.One, BlendOption.Zero, BlendOperation.Add, ColorWriteMaskFlags.None));
            Add("ReplaceColorKeepAlpha", Make(device, false, BlendOption.One, BlendOption.Zero, BlendOperation.Add, ColorWriteMaskFlags.Red | ColorWriteMaskFlags.Green | ColorWriteMaskFlags.Blue));
            Add("AlphaToCoverage", Make(device, false, BlendOption.One, BlendOption.Zero, BlendOperation.Add, ColorWriteMaskFlags.All, true));
            Add("AlphaBlendRGBA", Make(device, true, BlendOption.SourceAlpha, BlendOption.InverseSourceAlpha, BlendOperation.Add));
        }

        public BlendState Additive { get; private set; }

        private static BlendState Make(Device device, bool enabled, BlendOption source, BlendOption destination, BlendOperation operation,
            ColorWriteMaskFlags mask = ColorWriteMaskFlags.All, bool alphaToCoverage = false)
        {
            var description = new BlendStateDescription { AlphaToCoverageEnable = alphaToCoverage };
            description.RenderTarget[0] = new RenderTargetBlendDescription
            {
                IsBlendEnabled = enabled,
                SourceBlend = source,
                DestinationBlend = destination,
                BlendOperation = operation,
                SourceAlphaBlend = source,
                DestinationAlphaBlend = destination,
                AlphaBlendOperation = operation,
                RenderTargetWriteMask = mask
            };
            return new BlendState(device, description);
        }
    }
}
