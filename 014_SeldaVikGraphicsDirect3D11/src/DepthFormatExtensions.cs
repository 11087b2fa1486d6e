/*
 * Maps depth formats between the DXGI Format enum and this library's DepthFormat,
 * TypelessDepthFormat, DepthShaderViewFormat and StencilShaderViewFormat enums, and reports
 * whether a depth format carries stencil bits. GetDepthViewFormat accepts either a depth format or
 * a typeless one and turns it into a DepthFormat. The other methods take that DepthFormat and look
 * up its counterpart by member name. Every method handles the same four members (d16, d24s8, d32,
 * d32s8) and throws ArgumentException for any other value.
 */
using System;
using SharpDX.DXGI;

namespace SeldaVik.Graphics.Direct3D11
{
    public static class DepthFormatExtensions
    {
        public static DepthFormat GetDepthViewFormat(this
            Format format)
        {
            // The cast keeps the numeric value, so this switch matches only when the value of
            // format equals one of DepthFormat's four members; any other value falls through to
            // the typeless check.
            var returnVal = (DepthFormat) format;
            switch (returnVal)
            {
                case DepthFormat.d16:
                case DepthFormat.d24s8:
                case DepthFormat.d32:
                case DepthFormat.d32s8:
                    return returnVal;

                default:
                    // Reads the same numeric value as a TypelessDepthFormat, so a typeless
                    // resource format also resolves to its DepthFormat counterpart, e.g.
                    // TypelessDepthFormat.d24s8 returns DepthFormat.d24s8.
                    switch ((TypelessDepthFormat) format)
                    {
                        case TypelessDepthFormat.d16:
                            return DepthFormat.d16;
                        case TypelessDepthFormat.d24s8:
                            return DepthFormat.d24s8;
                        case TypelessDepthFormat.d32:
                            return DepthFormat.d32;
                        case TypelessDepthFormat.d32s8:
                            return DepthFormat.d32s8;
                        default:
                            // Reached by any value that matches neither enum, such as a color
                            // format.
                            throw new ArgumentException("format", "This is not a valid depth stencil view format");
                    }
            }
        }

        /// <summary>
        /// Returns the DepthShaderViewFormat member with the same name as depthFormat; an undefined
        /// DepthFormat value, such as one cast from an integer, throws.
        /// </summary>
        public static DepthShaderViewFormat GetShaderViewFormat(this DepthFormat depthFormat)
        {
            switch (depthFormat)
            {
                case DepthFormat.d16:
                    return DepthShaderViewFormat.d16;
                case DepthFormat.d24s8:
                    return DepthShaderViewFormat.d24s8;
                case DepthFormat.d32:
                    return DepthShaderViewFormat.d32;
                case DepthFormat.d32s8:
                    return DepthShaderViewFormat.d32s8;
                default:
                    throw new ArgumentException("format", "This is not a valid depth format");
            }
        }

        /// <summary>
        /// Returns the TypelessDepthFormat member with the same name, which is the reverse of the
        /// second switch in GetDepthViewFormat.
        /// </summary>
        public static TypelessDepthFormat GetTypelessFormat(this DepthFormat depthFormat)
        {
            switch (depthFormat)
            {
                case DepthFormat.d16:
                    return TypelessDepthFormat.d16;
                case DepthFormat.d24s8:
                    return TypelessDepthFormat.d24s8;
                case DepthFormat.d32:
                    return TypelessDepthFormat.d32;
                case DepthFormat.d32s8:
                    return TypelessDepthFormat.d32s8;
                default:
                    throw new ArgumentException("format", "This is not a valid depth format");
            }
        }

        /// <summary>
        /// d16 and d32 both map to StencilShaderViewFormat.d32; the two stencil formats map to
        /// their same-named members.
        /// </summary>
        public static StencilShaderViewFormat GetStencilShaderViewFormat(
            this DepthFormat depthFormat)
        {
            switch (depthFormat)
            {
                case DepthFormat.d16:
                    return StencilShaderViewFormat.d32;
                case DepthFormat.d24s8:
                    return StencilShaderViewFormat.d24s8;
                case DepthFormat.d32:
                    return StencilShaderViewFormat.d32;
                case DepthFormat.d32s8:
                    return StencilShaderViewFormat.d32s8;
                default:
                    throw new ArgumentException("format", "This is not a valid depth format");
            }
        }

        /// <summary>
        /// Returns true only for d24s8 and d32s8; an undefined value throws rather than returning
        /// false.
        /// </summary>
        public static bool HasStencil(this DepthFormat depthFormat)
        {
            switch (depthFormat)
            {
                case DepthFormat.d16:
                    return false;
                case DepthFormat.d24s8:
                    return true;
                case DepthFormat.d32:
                    return false;
                case DepthFormat.d32s8:
                    return true;
                default:
                    throw new ArgumentException("format", "This is not a valid depth format");
            }
        }
    }
}
