/*
 * Holds two families of tube-extrusion geometry shaders, one for each entry point of the same
 * effect. Each family is built as a set of variants over the radius, color and texture coordinate
 * switches. Callers pass the three flags and get the matching variant. Dispose releases every
 * variant in both sets.
 */
using System;

using SharpDX;
using SharpDX.Direct3D11;

using SeldaVik.Core;
using SeldaVik.Core.Graphics;
using Utilities = SeldaVik.Core.Utilities;

namespace SeldaVik.Graphics.Direct3D11
{
    [ShaderCollection("Line segment tube extruders", SchaderCollectionStorage.PreferShared)]
    public sealed class LineSegmentTubeExtrudeShaders : IDisposable
    {
        const string baseGS = "/fx/base/GS/";

        [ShaderDescriptor(baseGS + "/" + "Segment3d_Tube.fx", "GS_Line", ShaderByteCodeType.GeometryShader)]
        [ShaderBoolMacro("ENABLE_RADIUS", ShaderBoolMacro.Mode.ZeroOne)]
        [ShaderBoolMacro("ENABLE_COLOR", ShaderBoolMacro.Mode.ZeroOne)]
        [ShaderBoolMacro("ENABLE_TEXCOORD", ShaderBoolMacro.Mode.ZeroOne)]
        GeometryShaderResource[] gs_line;

        [ShaderDescriptor(baseGS + "/" + "Segment3d_Tube.fx", "GS_PointFromTo", ShaderByteCodeType.GeometryShader)]
        [ShaderBoolMacro("ENABLE_RADIUS", ShaderBoolMacro.Mode.ZeroOne)]
        [ShaderBoolMacro("ENABLE_COLOR", ShaderBoolMacro.Mode.ZeroOne)]
        [ShaderBoolMacro("ENABLE_TEXCOORD", ShaderBoolMacro.Mode.ZeroOne)]
        GeometryShaderResource[] gs_pointFromTo;


        /// <summary>
        /// Packs the flags into a three-bit index: radius is bit 2, color is bit 1 and texcoord is
        /// bit 0. For example, radius with texcoord gives 4 + 1 = 5. The array must hold at least
        /// eight entries in this order.
        /// </summary>
        public GeometryShaderResource GS_Line(bool enableRadius, bool enableColor, bool enableTexCoord)
        {
            var ix = 0;

            if (enableRadius)
            {
                ix |= 1 << 2;
            }

            if (enableColor)
            {
                ix |= 1 << 1;
            }

            if (enableTexCoord)
            {
                ix |= 1 << 0;
            }

            return gs_line[ix];
        }

        /// <summary>
        /// Uses the same bit layout as GS_Line, so a given set of flags maps to the same index in
        /// both arrays.
        /// </summary>
        public GeometryShaderResource GS_PointFromTo(bool enableRadius, bool enableColor, bool enableTexCoord)
        {
            var ix = 0;

            if (enableRadius)
            {
                ix |= 1 << 2;
            }

            if (enableColor)
            {
                ix |= 1 << 1;
            }

            if (enableTexCoord)
            {
                ix |= 1 << 0;
            }

            return gs_pointFromTo[ix];
        }

        public void Dispose()
        {
            Utilities.SafeDisposeAll(gs_line);
            Utilities.SafeDisposeAll(gs_pointFromTo);
        }
    }
}
