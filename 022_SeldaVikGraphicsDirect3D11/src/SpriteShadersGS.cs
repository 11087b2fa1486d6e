/*
 * Selects a sprite geometry shader variant from three sets of the same entry point: one without
 * texture coordinates, one with them, and one with them plus a texture index. Each set is indexed
 * by four flags: screen-space color, screen-space size, input color and input size. A lookup
 * therefore first chooses a table and then a bit index within it. Dispose releases all three sets.
 */
using System;

using SharpDX;
using SharpDX.Direct3D11;

using SeldaVik.Core;
using SeldaVik.Core.Collections;
using SeldaVik.Core.Graphics;
using Utilities = SeldaVik.Core.Utilities;

namespace SeldaVik.Graphics.Direct3D11
{
    [ShaderCollection("Sprite Geometry Shaders", SchaderCollectionStorage.PreferShared)]
    public sealed class SpriteShadersGS : IDisposable
    {
        const string baseGS = "/fx/base/GS/";

        /// <summary>
        /// Only this set defines OUTPUT_TEXCOORD as 0, and it is the table used whenever
        /// outputTexCoord is false.
        /// </summary>
        [ShaderDescriptor(baseGS + "/" + "Sprites3d.fx", "GS", ShaderByteCodeType.GeometryShader)]
        [ShaderMacro("OUTPUT_TEXCOORD", "0")]
        [ShaderBoolMacro("ENABLE_SCREEN_SPACE_COLOR", ShaderBoolMacro.Mode.ZeroOne)]
        [ShaderBoolMacro("ENABLE_SCREEN_SPACE_SIZE", ShaderBoolMacro.Mode.ZeroOne)]
        [ShaderBoolMacro("ENABLE_COLOR", ShaderBoolMacro.Mode.ZeroOne)]
        [ShaderBoolMacro("ENABLE_SIZE", ShaderBoolMacro.Mode.ZeroOne)]
        GeometryShaderResource[] gs_no_uv;

        [ShaderDescriptor(baseGS + "/" + "Sprites3d.fx", "GS", ShaderByteCodeType.GeometryShader)]
        [ShaderBoolMacro("ENABLE_SCREEN_SPACE_COLOR", ShaderBoolMacro.Mode.ZeroOne)]
        [ShaderBoolMacro("ENABLE_SCREEN_SPACE_SIZE", ShaderBoolMacro.Mode.ZeroOne)]
        [ShaderBoolMacro("ENABLE_COLOR", ShaderBoolMacro.Mode.ZeroOne)]
        [ShaderBoolMacro("ENABLE_SIZE", ShaderBoolMacro.Mode.ZeroOne)]
        GeometryShaderResource[] gs_uv;

        [ShaderDescriptor(baseGS + "/" + "Sprites3d.fx", "GS", ShaderByteCodeType.GeometryShader)]
        [ShaderMacro("ENABLE_TEXTUREINDEX", "1")]
        [ShaderBoolMacro("ENABLE_SCREEN_SPACE_COLOR", ShaderBoolMacro.Mode.ZeroOne)]
        [ShaderBoolMacro("ENABLE_SCREEN_SPACE_SIZE", ShaderBoolMacro.Mode.ZeroOne)]
        [ShaderBoolMacro("ENABLE_COLOR", ShaderBoolMacro.Mode.ZeroOne)]
        [ShaderBoolMacro("ENABLE_SIZE", ShaderBoolMacro.Mode.ZeroOne)]
        GeometryShaderResource[] gs_uv_slice;

        /// <summary>
        /// enableTextureIndex counts only when outputTexCoord is true. Without texture coordinates,
        /// gs_no_uv is used whatever enableTextureIndex is.
        /// </summary>
        public GeometryShaderResource GetGeometryShader(
            bool inputColor,
            bool inputSize,
            bool screenSpaceColor,
            bool screenSpaceSize,
            bool outputTexCoord,
            bool enableTextureIndex)
        {
            GeometryShaderResource[] table;

            if(outputTexCoord)
            {
                if (enableTextureIndex)
                {
                    table = gs_uv_slice;
                }
                else
                {
                    table = gs_uv;
                }
            }
            else
            {
                table = gs_no_uv;
            }

            // The index has four bits: screen-space color 8, screen-space size 4, input color 2
            // and input size 1. For example, screen-space size with input color gives 4 + 2 = 6.
            // Each table must hold at least sixteen entries in this order.
            int ix = 0;

            if (screenSpaceColor)
            {
                ix |= 1 << 3;
            }

            if (screenSpaceSize)
            {
                ix |= 1 << 2;
            }

            if (inputColor)
            {
                ix |= 1 << 1;
            }

            if (inputSize)
            {
                ix |= 1 << 0;
            }

            return table[ix];
        }

        public void Dispose()
        {
            Utilities.SafeDisposeAll(gs_no_uv);
            Utilities.SafeDisposeAll(gs_uv);
            Utilities.SafeDisposeAll(gs_uv_slice);
        }
    }
}
