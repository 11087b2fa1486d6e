/*
 * Lists four depth layouts across four enums: typeless formats for the texture, depth-view
 * formats, and shader-view formats for depth and for stencil. The members share names, so the
 * matching entry in each enum is found by name. For example, d24s8 maps to R24G8_Typeless,
 * D24_UNorm_S8_UInt, R24_UNorm_X8_Typeless and X24_Typeless_G8_UInt.
 */
using SeldaVik.Core.Graphics;
using SharpDX.Direct3D;
using SharpDX.Direct3D11;
using SDXDepthFormat = SharpDX.DXGI.Format;
using Format = SharpDX.DXGI.Format;

namespace SeldaVik.Graphics.Direct3D11
{
    public enum TypelessDepthFormat : int
    {
        d32 = (int)SharpDX.DXGI.Format.R32_Typeless,
        d24s8 = (int)SharpDX.DXGI.Format.R24G8_Typeless,
        d16 = (int)SharpDX.DXGI.Format.R16_Typeless,
        d32s8 = (int)SharpDX.DXGI.Format.R32G8X24_Typeless
    }

    public enum DepthFormat : int
    {
        d32 = (int)SharpDX.DXGI.Format.D32_Float,
        d24s8 = (int)SharpDX.DXGI.Format.D24_UNorm_S8_UInt,
        d16 = (int)SharpDX.DXGI.Format.D16_UNorm,
        d32s8 = (int)SharpDX.DXGI.Format.D32_Float_S8X24_UInt
    }

    public enum DepthShaderViewFormat : int
    {
        d32 = (int)SharpDX.DXGI.Format.R32_Float,
        d24s8 = (int)SharpDX.DXGI.Format.R24_UNorm_X8_Typeless,
        d16 = (int)SharpDX.DXGI.Format.R16_UNorm,
        d32s8 = (int)SharpDX.DXGI.Format.R32_Float_X8X24_Typeless
    }

    public enum StencilShaderViewFormat : int
    {
        /// <summary>
        /// d32 and d16 have no stencil bits, so their value is 0, which is DXGI's Unknown format.
        /// </summary>
        d32 = 0,
        d24s8 = (int)SharpDX.DXGI.Format.X24_Typeless_G8_UInt,
        d16 = 0,
        d32s8 = (int)SharpDX.DXGI.Format.X32_Typeless_G8X24_UInt
    }
}
