using SeldaVik.Core.Graphics;
using SharpDX.Direct3D11;

namespace SeldaVik.Graphics.Direct3D11.Texture
{
    // Subresource order
    // https://learn.microsoft.com/en-us/windows/win32/api/d3d11/nf-d3d11-id3d11devicecontext-copysubresourceregion?redirectedfrom=MSDN#remarks

    public enum DdsBlockType : int
    {
        /// <summary>
        /// Each value is the DXGI format itself, so a cast yields the compressed format to use.
        /// </summary>
        BC1 = (int)SharpDX.DXGI.Format.BC1_UNorm,
        BC2 = (int)SharpDX.DXGI.Format.BC2_UNorm,
        BC3 = (int)SharpDX.DXGI.Format.BC3_UNorm,
        /// <summary>
        /// Unsigned alpha
        /// </summary>
        BC4U = (int)SharpDX.DXGI.Format.BC4_UNorm,
        /// <summary>
        /// Signed alpha
        /// </summary>
        BC4S = (int)SharpDX.DXGI.Format.BC4_SNorm,
        /// <summary>
        /// Unsigned normals
        /// </summary>
        BC5U = (int)SharpDX.DXGI.Format.BC5_UNorm,
        /// <summary>
        /// Signed normals
        /// </summary>
        BC5S = (int)SharpDX.DXGI.Format.BC5_SNorm,
        /// <summary>
        /// BC7 quality is chosen separately through BC7Mode.
        /// </summary>
        BC7 = (int)SharpDX.DXGI.Format.BC7_UNorm,
        /// <summary>
        /// Signed HDR
        /// </summary>
        BC6S = (int)SharpDX.DXGI.Format.BC6H_Sf16,
        /// <summary>
        /// Unsigned HDR
        /// </summary>
        BC6U = (int)SharpDX.DXGI.Format.BC6H_Uf16,
    }

    /// <summary>
    /// Trades BC7 compression speed against quality. AllModes searches every mode and is the
    /// slowest.
    /// </summary>
    public enum BC7Mode : int
    {
        /// <summary>
        /// Specifies the default mode of BC7 compression.
        /// </summary>
        Default = 0,

        /// <summary>
        /// quick mode selections
        /// </summary>
        Quick = 1,

        /// <summary>
        /// try all modes
        /// </summary>
        AllModes = 2,
    }
}
