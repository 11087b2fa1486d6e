/*
 * Tells whether a DXGI format stores one colour channel, as a switch over the known single-channel
 * formats.
 */
using SharpDX.DXGI;

namespace SeldaVik.Graphics.Direct3D11
{
    public static class FormatExtensions
    {
        /// <summary>
        /// R32, R16 and R8 variants plus BC4 count as single channel. For example, R32_Float gives
        /// true, while R8G8_UNorm falls to default and gives false.
        /// </summary>
        public static bool IsSingleChannel(this Format format)
        {
            switch (format)
            {
                case Format.R32_Float:
                case Format.R32_SInt:
                case Format.R32_UInt:
                case Format.R32_Typeless:

                case Format.R16_Float:
                case Format.R16_SInt:
                case Format.R16_UInt:
                case Format.R16_SNorm:
                case Format.R16_UNorm:
                case Format.R16_Typeless:

                case Format.R8_SInt:
                case Format.R8_UInt:
                case Format.R8_SNorm:
                case Format.R8_UNorm:
                case Format.R8_Typeless:

                case Format.BC4_Typeless:
                case Format.BC4_UNorm:
                case Format.BC4_SNorm:
                    return true;
                default:
                    return false;
            }
        }
    }
}
