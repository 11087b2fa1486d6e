/*
 * Holds one clear colour for each render target slot, rt0 to rt7, which matches Direct3D 11's
 * eight simultaneous targets.
 */
namespace SeldaVik.Graphics.Direct3D11
{
    public struct RenderPassClearColor
    {
        public SharpDX.Color4 rt0;
        public SharpDX.Color4 rt1;
        public SharpDX.Color4 rt2;
        public SharpDX.Color4 rt3;
        public SharpDX.Color4 rt4;
        public SharpDX.Color4 rt5;
        public SharpDX.Color4 rt6;
        public SharpDX.Color4 rt7;
    }
}
