// Stand-in for FeralTic's SamplerStates (the FeralTic DX11 layer, see README.md): the named sampler
// states of a device.
using SharpDX.Direct3D11;
using SharpDX.Mathematics.Interop;

namespace FeralTic.DX11
{
    public class SamplerStates : DX11StateCollection<SamplerState>
    {
        public SamplerStates(Device device) : base("DX11SamplerStates")
        {
            foreach (var name in new[] { "Linear", "Point", "Anisotropic" })
            {
                var filter = name == "Linear" ? Filter.MinMagMipLinear : name == "Point" ? Filter.MinMagMipPoint : Filter.Anisotropic;
                Add(name + "Wrap", Make(device, filter, TextureAddressMode.Wrap));
                Add(name + "Clamp", Make(device, filter, TextureAddressMode.Clamp));
                Add(name + "Mirror", Make(device, filter, TextureAddressMode.Mirror));
                Add(name + "BlackBorder", Make(device, filter, TextureAddressMode.Border));
            }
            Add("PointShadowSampler", Make(device, Filter.MinMagMipPoint, TextureAddressMode.Border, Comparison.Never, new RawColor4(1, 1, 1, 1)));
            Add("PointComparisonShadowSampler", Make(device, Filter.ComparisonMinMagMipPoint, TextureAddressMode.Border, Comparison.LessEqual, new RawColor4(1, 1, 1, 1)));
        }

        private static SamplerState Make(Device device, Filter filter, TextureAddressMode address,
            Comparison comparison = Comparison.Never, RawColor4 border = default(RawColor4))
        {
            return new SamplerState(device, new SamplerStateDescription
            {
                Filter = filter,
                AddressU = address,
                AddressV = address,
                AddressW = address,
                ComparisonFunction = comparison,
                MaximumAnisotropy = filter == Filter.Anisotropic ? 16 : 1,
                MaximumLod = float.MaxValue,
                BorderColor = border
            });
        }
    }
}
