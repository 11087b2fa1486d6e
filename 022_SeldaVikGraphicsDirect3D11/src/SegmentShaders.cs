/*
 * Builds vertex, geometry and pixel shader pipeline states for segments read from buffers. Vertex
 * shaders come in four arrays, one for each combination of the per-segment color and size buffer
 * macros, and each array is indexed by FetchMode. Geometry shaders come as four single variants
 * over color and texture coordinate output. Each accessor picks the vertex variant by casting the
 * fetch mode to an index. It uses the caller's geometry shader if one is given, otherwise its own
 * default, and pairs them with the caller's pixel shader. Dispose releases every owned variant.
 */
using System;

using SharpDX;
using SharpDX.Direct3D11;

using SeldaVik.Core;
using SeldaVik.Core.Graphics;
using Utilities = SeldaVik.Core.Utilities;

namespace SeldaVik.Graphics.Direct3D11
{
    [ShaderCollection("Line segment renderers", SchaderCollectionStorage.PreferShared)]
    public sealed class SegmentShaders : IDisposable
    {
        const string baseVS = "/fx/base/VS/";
        const string baseGS = "/fx/base/GS/";
        const string basePS = "/fx/base/PS/";

        /// <summary>
        /// Declaration order matters because each value's integer is used directly as the index
        /// into the vertex shader arrays. FromTo_SeparateBuffers is 0 and
        /// FromDirection_SeparateBuffers is 5. Inserting or reordering values shifts every lookup.
        /// </summary>
        public enum FetchMode
        {
            FromTo_SeparateBuffers,
            FromTo_PackedBuffer,
            FromTo_PairBuffer,
            FromTo_Indexed_SeparateBuffer,
            FromTo_Indexed_PairBuffer,
            FromDirection_SeparateBuffers,
        }

        /// <summary>
        /// Indexed by the integer of a FetchMode and built without the size and color buffer
        /// macros. PositionOnly uses it when no radius is requested, and PositionGradient also uses
        /// it.
        /// </summary>
        [ShaderDescriptor(baseVS + "/" + "Segment3d_BufferSource.fx", "VS", ShaderByteCodeType.VertexShader)]
        [ShaderEnumMacroRange("SEGMENT_FETCH_MODE", typeof(FetchMode))]
        VertexShaderResource[] vs_positionOnly;

        [ShaderDescriptor(baseVS + "/" + "Segment3d_BufferSource.fx", "VS", ShaderByteCodeType.VertexShader)]
        [ShaderEnumMacroRange("SEGMENT_FETCH_MODE", typeof(FetchMode))]
        [ShaderMacro("ENABLE_SIZE_BUFFER", "1")]
        VertexShaderResource[] vs_position_size;

        [ShaderDescriptor(baseVS + "/" + "Segment3d_BufferSource.fx", "VS", ShaderByteCodeType.VertexShader)]
        [ShaderEnumMacroRange("SEGMENT_FETCH_MODE", typeof(FetchMode))]
        [ShaderMacro("ENABLE_COLOR_BUFFER", "1")]
        VertexShaderResource[] vs_position_color;

        [ShaderDescriptor(baseVS + "/" + "Segment3d_BufferSource.fx", "VS", ShaderByteCodeType.VertexShader)]
        [ShaderEnumMacroRange("SEGMENT_FETCH_MODE", typeof(FetchMode))]
        [ShaderMacro("ENABLE_COLOR_BUFFER", "1")]
        [ShaderMacro("ENABLE_SIZE_BUFFER", "1")]
        VertexShaderResource[] vs_position_color_size;

        [ShaderDescriptor(baseGS + "/" + "Segment3d_Line.fx", "GS", ShaderByteCodeType.GeometryShader)]
        GeometryShaderResource gs_position;

        [ShaderDescriptor(baseGS + "/" + "Segment3d_Line.fx", "GS", ShaderByteCodeType.GeometryShader)]
        [ShaderMacro("ENABLE_COLOR", "1")]
        GeometryShaderResource gs_position_color;

        [ShaderDescriptor(baseGS + "/" + "Segment3d_Line.fx", "GS", ShaderByteCodeType.GeometryShader)]
        [ShaderMacro("OUTPUT_TEXCOORD", "1")]
        GeometryShaderResource gs_position_uv;

        [ShaderDescriptor(baseGS + "/" + "Segment3d_Line.fx", "GS", ShaderByteCodeType.GeometryShader)]
        [ShaderMacro("ENABLE_COLOR", "1")]
        [ShaderMacro("OUTPUT_TEXCOORD", "1")]
        GeometryShaderResource gs_position_color_uv;

        /// <summary>
        /// With useRadius the size-buffer variant for the same fetch mode is used, otherwise the
        /// position-only one. For example, FromTo_PairBuffer with radius reads vs_position_size[2].
        /// A non-null custom geometry shader replaces gs_position.
        /// </summary>
        public PipelineState PositionOnly(FetchMode fetchMode, bool useRadius, GeometryShaderResource customGeometryShader, PixelShaderResource pixelShader)
        {
            var geometryShader = customGeometryShader != null ? customGeometryShader : gs_position;

            int ix = (int)fetchMode;

            if (useRadius)
            {
                return PipelineState.VS_GS_PS(vs_position_size[ix], geometryShader, pixelShader);
            }
            else
            {
                return PipelineState.VS_GS_PS(vs_positionOnly[ix], geometryShader, pixelShader);
            }
        }

        /// <summary>
        /// Makes the same choice as PositionOnly, but over the color-buffer arrays, and defaults to
        /// gs_position_color.
        /// </summary>
        public PipelineState PositionColor(FetchMode fetchMode, bool useRadius, GeometryShaderResource customGeometryShader, PixelShaderResource pixelShader)
        {
            var geometryShader = customGeometryShader != null ? customGeometryShader : gs_position_color;

            int ix = (int)fetchMode;

            if (useRadius)
            {
                return PipelineState.VS_GS_PS(vs_position_color_size[ix], geometryShader, pixelShader);
            }
            else
            {
                return PipelineState.VS_GS_PS(vs_position_color[ix], geometryShader, pixelShader);
            }
        }

        /// <summary>
        /// Pairs the position-only vertex variant with gs_position_uv, which is built with
        /// OUTPUT_TEXCOORD, unless a custom geometry shader is given.
        /// </summary>
        public PipelineState PositionGradient(FetchMode fetchMode, bool useRadius, GeometryShaderResource customGeometryShader, PixelShaderResource pixelShader)
        {
            var geometryShader = customGeometryShader != null ? customGeometryShader : gs_position_uv;

            int ix = (int)fetchMode;

            return PipelineState.VS_GS_PS(vs_positionOnly[ix], geometryShader, pixelShader);
        }

        /// <summary>
        /// Works like PositionGradient, but takes the color-buffer vertex variant and defaults to
        /// gs_position_color_uv as the geometry shader.
        /// </summary>
        public PipelineState PositionColorGradient(FetchMode fetchMode, bool useRadius, GeometryShaderResource customGeometryShader, PixelShaderResource pixelShader)
        {
            var geometryShader = customGeometryShader != null ? customGeometryShader : gs_position_color_uv;

            int ix = (int)fetchMode;

            return PipelineState.VS_GS_PS(vs_position_color[ix], geometryShader, pixelShader);
        }

        public void Dispose()
        {
            Utilities.SafeDisposeAll(vs_positionOnly);
            Utilities.SafeDisposeAll(vs_position_color);
            Utilities.SafeDisposeAll(vs_position_color_size);
            Utilities.SafeDisposeAll(vs_position_size);

            Utilities.SafeDispose(ref gs_position);
            Utilities.SafeDispose(ref gs_position_color);
            Utilities.SafeDispose(ref gs_position_color_uv);
            Utilities.SafeDispose(ref gs_position_uv);
        }
    }
}
