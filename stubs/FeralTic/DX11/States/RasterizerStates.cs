// Stand-in for FeralTic's RasterizerStates (the FeralTic DX11 layer, see README.md): the named
// rasterizer states of a device.
using SharpDX.Direct3D11;

namespace FeralTic.DX11
{
    public class RasterizerStates : DX11StateCollection<RasterizerState>
    {
        public RasterizerStates(Device device) : base("DX11RasterizerStates")
        {
            Add("BackCull", Make(device, FillMode.Solid, CullMode.Back));
            Add("FrontCull", Make(device, FillMode.Solid, CullMode.Front));
            NoCullSolid = Add("NoCull", Make(device, FillMode.Solid, CullMode.None));
            Add("WireFrame", Make(device, FillMode.Wireframe, CullMode.None));
            Add("LineAlphaBlend", Make(device, FillMode.Solid, CullMode.None, antialiasedLines: true));
            Add("LineQuadrilateral", Make(device, FillMode.Solid, CullMode.None, multisample: true));
            Add("NoCullScissorClip", Make(device, FillMode.Solid, CullMode.None, scissor: true));
            Add("NoDepthClip", Make(device, FillMode.Solid, CullMode.Back, depthClip: false));
        }

        public RasterizerState NoCullSolid { get; private set; }

        private static RasterizerState Make(Device device, FillMode fill, CullMode cull, bool depthClip = true, bool scissor = false,
            bool multisample = false, bool antialiasedLines = false)
        {
            return new RasterizerState(device, new RasterizerStateDescription
            {
                FillMode = fill,
                CullMode = cull,
                IsDepthClipEnabled = depthClip,
                IsScissorEnabled = scissor,
                IsMultisampleEnabled = multisample,
                IsAntialiasedLineEnabled = antialiasedLines
            });
        }
    }
}
