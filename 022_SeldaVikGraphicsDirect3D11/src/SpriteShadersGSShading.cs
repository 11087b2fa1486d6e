/*
 * Selects sprite geometry shaders the same way as SpriteShadersGS, but every variant is built with
 * OUTPUT_WORLDPOSITION and an extra normal switch. The three tables are again split by texture
 * coordinate output and texture index. Within a table, five flags form the index, so each table
 * must hold at least thirty-two entries. Dispose releases all three tables.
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
    [ShaderCollection("Sprite geometry shaders (with normals)", SchaderCollectionStorage.PreferShared)]
    public sealed class SpriteShadersGSShading : IDisposable
    {
        const string baseGS = "/fx/base/GS/";

        /// <summary>
        /// Only this table defines OUTPUT_TEXCOORD as 0, and it is chosen whenever outputTexCoord
        /// is false.
        /// </summary>
        [ShaderDescriptor(baseGS + "/" + "Sprites3d.fx", "GS", ShaderByteCodeType.GeometryShader)]
        [ShaderMacro("OUTPUT_TEXCOORD", "0")]
        [ShaderMacro("OUTPUT_WORLDPOSITION", "1")]
        [ShaderBoolMacro("ENABLE_SCREEN_SPACE_COLOR", ShaderBoolMacro.Mode.ZeroOne)]
        [ShaderBoolMacro("ENABLE_SCREEN_SPACE_SIZE", ShaderBoolMacro.Mode.ZeroOne)]
        [ShaderBoolMacro("ENABLE_COLOR", ShaderBoolMacro.Mode.ZeroOne)]
        [ShaderBoolMacro("ENABLE_SIZE", ShaderBoolMacro.Mode.ZeroOne)]
        [ShaderBoolMacro("ENABLE_NORMAL", ShaderBoolMacro.Mode.ZeroOne)]
        GeometryShaderResource[] gs_no_uv;

        /// <summary>
        /// Carries the same switches as gs_no_uv, but without the OUTPUT_TEXCOORD override.
        /// </summary>
        [ShaderDescriptor(baseGS + "/" + "Sprites3d.fx", "GS", ShaderByteCodeType.GeometryShader)]
        [ShaderBoolMacro("ENABLE_SCREEN_SPACE_COLOR", ShaderBoolMacro.Mode.ZeroOne)]
        [ShaderBoolMacro("ENABLE_SCREEN_SPACE_SIZE", ShaderBoolMacro.Mode.ZeroOne)]
        [ShaderBoolMacro("ENABLE_COLOR", ShaderBoolMacro.Mode.ZeroOne)]
        [ShaderBoolMacro("ENABLE_SIZE", ShaderBoolMacro.Mode.ZeroOne)]
        [ShaderBoolMacro("ENABLE_NORMAL", ShaderBoolMacro.Mode.ZeroOne)]
        [ShaderMacro("OUTPUT_WORLDPOSITION", "1")]
        GeometryShaderResource[] gs_uv;

        // texture array shader
        [ShaderDescriptor(baseGS + "/" + "Sprites3d.fx", "GS", ShaderByteCodeType.GeometryShader)]
        [ShaderMacro("ENABLE_TEXTUREINDEX", "1")]
        [ShaderBoolMacro("ENABLE_SCREEN_SPACE_COLOR", ShaderBoolMacro.Mode.ZeroOne)]
        [ShaderBoolMacro("ENABLE_SCREEN_SPACE_SIZE", ShaderBoolMacro.Mode.ZeroOne)]
        [ShaderBoolMacro("ENABLE_COLOR", ShaderBoolMacro.Mode.ZeroOne)]
        [ShaderBoolMacro("ENABLE_SIZE", ShaderBoolMacro.Mode.ZeroOne)]
        [ShaderBoolMacro("ENABLE_NORMAL", ShaderBoolMacro.Mode.ZeroOne)]
        [ShaderMacro("OUTPUT_WORLDPOSITION", "1")]
        GeometryShaderResource[] gs_uv_slice;

        /// <summary>
        /// passNormals takes the lowest bit, which moves every other flag one place up compared
        /// with SpriteShadersGS. Indices from the two classes are therefore not interchangeable.
        /// </summary>
        public GeometryShaderResource GetGeometryShader(
            bool inputColor,
            bool inputSize,
            bool screenSpaceColor,
            bool screenSpaceSize,
            bool passNormals,
            bool outputTexCoord,
            bool enableTextureIndex)
        {
            GeometryShaderResource[] table;

            // The texture index flag is ignored unless texture coordinates are output.
            if (outputTexCoord)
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

            // The bits are screen-space color 16, screen-space size 8, input color 4, input size 2
            // and normals 1. For example, input color with normals gives 4 + 1 = 5, and all five
            // flags give 31, the last entry.
            int ix = 0;

            if (screenSpaceColor)
            {
                ix |= 1 << 4;
            }

            if (screenSpaceSize)
            {
                ix |= 1 << 3;
            }

            if (inputColor)
            {
                ix |= 1 << 2;
            }

            if (inputSize)
            {
                ix |= 1 << 1;
            }

            if (passNormals)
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
