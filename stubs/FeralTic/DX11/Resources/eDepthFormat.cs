// Stand-in for FeralTic's eDepthFormat (the FeralTic DX11 layer, see README.md): the depth buffer
// formats a depth stencil is made with.
namespace FeralTic.DX11.Resources
{
    public enum eDepthFormat
    {
        /// <summary>16-bit depth, no stencil.</summary>
        D16,
        /// <summary>24-bit depth with 8-bit stencil.</summary>
        D24,
        /// <summary>32-bit float depth, no stencil.</summary>
        D32_Float
    }
}
