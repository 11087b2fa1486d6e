/*
 * Supplies pipeline states for drawing segments from a 2D field. One vertex shader is shared and
 * the caller supplies the pixel shader. The geometry shader is chosen by whether texture
 * coordinates are needed. Dispose releases the three shader resources this class owns, but not the
 * pixel shader passed in by the caller.
 */
using System;

using SharpDX;
using SharpDX.Direct3D11;

using SeldaVik.Core;
using SeldaVik.Core.Graphics;
using Utilities = SeldaVik.Core.Utilities;

namespace SeldaVik.Graphics.Direct3D11
{
    [ShaderCollection("Line from field renderer", SchaderCollectionStorage.PreferShared)]
    public sealed class SegmentFieldSourceShaders : IDisposable
    {
        const string baseVS = "/fx/base/VS/";
        const string baseGS = "/fx/base/GS/";
        const string basePS = "/fx/base/PS/";

        [ShaderDescriptor(baseVS + "/" + "Segment3d_FieldSource.fx", "VS_2D", ShaderByteCodeType.VertexShader)]
        VertexShaderResource vs_2d;

        [ShaderDescriptor(baseGS + "/" + "Segment3d_Line.fx", "GS", ShaderByteCodeType.GeometryShader)]
        GeometryShaderResource gs_position;

        /// <summary>
        /// Uses the same Segment3d_Line entry point as gs_position, built with OUTPUT_TEXCOORD.
        /// Get2dFieldViewSolidColorGradient pairs it with the caller's pixel shader.
        /// </summary>
        [ShaderDescriptor(baseGS + "/" + "Segment3d_Line.fx", "GS", ShaderByteCodeType.GeometryShader)]
        [ShaderMacro("OUTPUT_TEXCOORD", "1")]
        GeometryShaderResource gs_position_uv;


        public PipelineState Get2dFieldViewSolidColor(PixelShaderResource pixelShader)
        {
            return PipelineState.VS_GS_PS(vs_2d, gs_position, pixelShader);
        }

        public PipelineState Get2dFieldViewSolidColorGradient(PixelShaderResource pixelShader)
        {
            return PipelineState.VS_GS_PS(vs_2d, gs_position_uv, pixelShader);
        }

        public void Dispose()
        {
            Utilities.SafeDispose(ref vs_2d);

            Utilities.SafeDispose(ref gs_position);
            Utilities.SafeDispose(ref gs_position_uv);
        }
    }
}
